/*
 * Wraps a capture board Frame as a linear camera frame: each property reads the Frame when asked,
 * WaitEnd blocks until the board finishes the frame or the timeout passes, and Dispose disposes
 * the Frame.
 */
using System;
using SysaLix.IKapBoard;
using SysaLix.Imaging;

namespace DaldeZo.ImageGrabServer.Services.IKapLinearCamera;

internal sealed class KapCameraLargeFrame : ILinerCameraFrame
{
    private readonly Frame _frameBuffer;

    public KapCameraLargeFrame(Frame frameBuffer)
    {
        _frameBuffer = frameBuffer;
    }

    public DateTime TimeStamp => _frameBuffer.Timestamp;
    public IBitmapData Image => _frameBuffer.ImageData;
    public long FrameIndex => _frameBuffer.FrameIndex;
    public int Lines => _frameBuffer.GetBufferStatus().Lines;


    public bool WaitEnd(int timeout)
    {
        return _frameBuffer.WaitFrameEnd(timeout);
    }

    public void Dispose()
    {
        _frameBuffer.Dispose();
    }
}
