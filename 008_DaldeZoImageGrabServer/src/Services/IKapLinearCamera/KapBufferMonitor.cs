/*
 * Wraps one frame-grabber buffer and keeps a snapshot of its status. Lines, IsEmpty, IsTransferEnd
 * and FrameIndex hold the values read by the last Update, so callers must call Update before
 * reading them; Width and Height read the buffer directly.
 */
using SysaLix.IKapBoard;

namespace DaldeZo.ImageGrabServer.Services.IKapLinearCamera;

/// <summary>
/// 采集卡一个缓冲区的填充状态；Update 时读取
/// </summary>
internal sealed class KapBufferMonitor : IFrameBufferMonitor
{
    private readonly FrameBuffer _buffer;

    public KapBufferMonitor(FrameBuffer buffer)
    {
        _buffer = buffer;
        // Until the first Update, FrameIndex stays -1 and IsEmpty stays true.
        FrameIndex = -1;
    }

    public int Width => _buffer.Width;
    public int Height => _buffer.Height;
    public int Lines { get; private set; }
    public bool IsEmpty { get; private set; } = true;
    public bool IsTransferEnd { get; private set; }
    public long FrameIndex { get; private set; }

    public void Update()
    {
        var status = _buffer.GetBufferStatus();
        Lines = status.Lines;
        IsEmpty = status.IsEmpty;
        IsTransferEnd = !status.IsTransferring;
        FrameIndex = _buffer.CurrentFrameIndex;
    }
}
