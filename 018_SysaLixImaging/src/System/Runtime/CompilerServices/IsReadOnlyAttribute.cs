namespace System.Runtime.CompilerServices;

#pragma warning disable IDE0130
#pragma warning restore IDE0130

/// <summary>
/// 指示可以将类型标记为只读结构。
/// </summary>
/// <remarks>无法继承此类。</remarks>
internal sealed class IsReadOnlyAttribute : Attribute
{
}
