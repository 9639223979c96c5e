/*
 * Wraps one captured line-camera frame with its index, timestamp, frame time and line count, and
 * owns its image: disposing the frame disposes the image.
 */
using SysaLix.Imaging;
using SysaLix.Service;

namespace DaldeZo.ImageGrabServer.Services;

/// <summary>
/// 帧数据
/// </summary>
sealed class CameraFrame : ILinerCameraFrame, IDisposable
{
    /// <summary>
    /// 构造
    /// </summary>
    /// <param name="image"></param>
    /// <param name="frameIndex"></param>
    public CameraFrame(IBitmapData image, long frameIndex, DateTime timeStamp, int frameTime, int lines)
    {
        Image = image;
        FrameIndex = frameIndex;
        TimeStamp = timeStamp;
        FrameTime = frameTime;
        Lines = lines;
    }

    public IBitmapData Image { get; }

    public long FrameIndex { get; }

    public DateTime TimeStamp { get; }
    public int FrameTime { get; }
    public int Lines { get; }

    /// <summary>
    /// 同步等待
    /// </summary>
    /// <param name="timeout"></param>
    /// <returns></returns>
    public bool WaitEnd(int timeout)
    {
        return true;
    }

    #region IDisposable
    /// <summary>
    /// True when constructed with a null image, in which case Dispose does nothing.
    /// </summary>
    public bool IsEmpty => Image == null;

    public void Dispose()
    {
        Image?.Dispose();
    }
    #endregion
}
