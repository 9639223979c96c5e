namespace DaldeZo.ImageGrabServer
{
    /// <summary>
    /// Values are implicit, so OK is 0 and is the default.
    /// </summary>
    public enum BoardStatus
    {
        /// <summary>
        /// 完成
        /// </summary>
        OK,

        /// <summary>
        /// 被取消
        /// </summary>
        Canceled,

        /// <summary>
        /// 抓取失败
        /// </summary>
        Error
    }
}
