namespace System.Runtime.CompilerServices;

#pragma warning disable IDE0130
#pragma warning restore IDE0130

/// <summary>
/// 表示制作该程序集时所用的确切规则版本。
/// </summary>
/// <remarks>
/// 不能对其继承。
/// Internal类型。
/// </remarks>
[AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
internal sealed partial class RefSafetyRulesAttribute : Attribute
{
    /// <summary>
    /// 使用规则版本初始化类的新实例。
    /// </summary>
    /// <param name="version">规则版本。</param>
    public RefSafetyRulesAttribute(int version)
    {
        // Version is not declared in this file; it is defined in another part of this partial
        // class.
        this.Version = version;
    }
}
