namespace System.Runtime.CompilerServices;

#pragma warning disable IDE0130
#pragma warning restore IDE0130

/// <summary>
/// 指示泛型参数为非托管类型。
/// </summary>
/// <remarks>无法继承此类。</remarks>
internal sealed class IsUnmanagedAttribute : Attribute
{
}
