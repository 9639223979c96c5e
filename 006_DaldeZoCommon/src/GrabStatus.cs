namespace DaldeZo.Common
{
    /// <summary>
    /// 取图状态, in the order a grab goes through them.
    /// </summary>
    public enum GrabStatus
    {
        /// <summary>
        /// 正在扫描
        /// </summary>
        Scaning,
        /// <summary>
        /// 扫描结束, 等待图像处理完成
        /// </summary>
        WaitFinish,
        /// <summary>
        /// 已完成
        /// </summary>
        Finish,
        /// <summary>
        /// 已取消
        /// </summary>
        Cancelled,
    }
}
