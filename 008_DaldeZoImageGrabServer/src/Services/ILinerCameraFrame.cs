/*
 * A disposable line-camera frame with a timestamp, an image, a frame index and a line count, plus
 * a WaitEnd call that takes a timeout.
 */
using SysaLix.Imaging;

using System;

namespace DaldeZo.ImageGrabServer.Services
{
    interface ILinerCameraFrame : IDisposable
    {
        DateTime TimeStamp { get; }

        IBitmapData Image { get; }
        long FrameIndex { get; }
        int Lines { get; }

        bool WaitEnd(int timeout);
    }
}
