using System;

namespace Microsoft.CodeAnalysis;

#pragma warning disable IDE0130
#pragma warning restore IDE0130

/// <summary>
/// 标记嵌入到程序集中的类型。
/// </summary>
/// <remarks>无法继承此类。</remarks>
internal sealed class EmbeddedAttribute : Attribute
{
}
