namespace DaldeZo.ImageGrabServer.Services
{
    /// <summary>
    /// 数据缓冲区接口
    /// </summary>
    public interface IBufferStatus
    {
        /// <summary>
        /// 缓冲区是否空
        /// </summary>
        bool IsEmpty { get; }

        /// <summary>
        /// 缓冲区最大行数
        /// </summary>
        int MaxLines { get; }

        /// <summary>
        /// 缓冲区当前行数
        /// </summary>
        int CurrentLines { get; }
    }
}
