/*
 * A disposable bitmap that also reports its line count and a transfer state.
 */
using SysaLix.Imaging;
using System;

namespace DaldeZo.ImageGrabServer.Services.ImageGrab
{
    public interface ILineScanImage : IBitmapData, IBitmapSource, IDisposable
    {
        /// <summary>
        /// 图像行数
        /// </summary>
        int Lines { get; }

        /// <summary>
        /// 状态
        /// </summary>
        LineScanImageState Status { get; }
    }

    /// <summary>
    /// The state is Empty, Transferring or Finished, and Empty is the default value of 0.
    /// </summary>
    public enum LineScanImageState
    {
        Empty,
        Transferring,
        Finished
    }
}
