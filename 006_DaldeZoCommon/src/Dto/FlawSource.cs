namespace DaldeZo.Common.Dto
{
    /// <summary>
    /// 缺陷源头: which part reported the flaw.
    /// </summary>
    public enum FlawSource
    {
        /// <summary>
        /// 检测服务器
        /// </summary>
        ServerA,
    }
}
