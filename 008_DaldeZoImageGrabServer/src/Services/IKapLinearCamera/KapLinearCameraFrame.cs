/*
 * Adapts a board Frame to the frame type that FetchFrame hands out; every property reads the Frame
 * live, WaitEnd waits up to the timeout for the frame to finish, and Dispose releases the Frame.
 */
using System;
using SysaLix.IKapBoard;
using SysaLix.Imaging;

namespace DaldeZo.ImageGrabServer.Services.IKapLinearCamera;

internal sealed class KapLinearCameraFrame : ILinerCameraFrame
{
    private readonly Frame _frameBuffer;
    public DateTime TimeStamp => _frameBuffer.Timestamp;
    public IBitmapData Image => _frameBuffer.ImageData;
    public long FrameIndex => _frameBuffer.FrameIndex;
    public int Lines => _frameBuffer.GetBufferStatus().Lines;

    public KapLinearCameraFrame(Frame frameBuffer)
    {
        _frameBuffer = frameBuffer;
    }

    public bool WaitEnd(int timeout)
    {
        return _frameBuffer.WaitFrameEnd(timeout);
    }


    public void Dispose()
    {
        _frameBuffer.Dispose();
    }
}
