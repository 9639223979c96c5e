/*
 * Read-only state of one frame buffer, read by the progress viewer.
 */
namespace DaldeZo.ImageGrabServer.Services
{
    interface IFrameBufferMonitor
    {
        int Width { get; }

        int Height { get; }

        /// <summary>
        /// 暂存行数（不等于 Height）
        /// </summary>
        int Lines { get; }

        bool IsEmpty { get; }
        bool IsTransferEnd { get; }
        /// <summary>
        /// The viewer shows no index for a value of -1 or lower.
        /// </summary>
        long FrameIndex { get; }
    }
}
