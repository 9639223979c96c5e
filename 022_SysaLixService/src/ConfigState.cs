namespace SysaLix.Service.Design
{
    /// <summary>
    /// NotConfigured is 0, so it is the default value.
    /// </summary>
    public enum ConfigState
    {
        /// <summary>
        /// 未配置
        /// </summary>
        NotConfigured,
        /// <summary>
        /// 已配置
        /// </summary>
        Configured,
        /// <summary>
        /// 配置发生错误
        /// </summary>
        Error,
    }
}
