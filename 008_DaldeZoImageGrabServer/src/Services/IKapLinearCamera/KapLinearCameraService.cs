/*
 * Drives one capture board for a linear camera. DoWork, run by the service host, finds and opens
 * the board chosen by BoardIndex, optionally loads its configuration file, hooks the board's
 * frame, lost-frame and input events, then idles until cancelled and closes the board. Start needs
 * that open board: it builds a grab configuration and begins continuous capture, each started
 * frame is queued in _imageBuffers, and FetchFrame takes frames from that queue. Stop cancels
 * waiting fetches and stops the grab.
 */
using System;
using SysaLix.Service;
using SysaLix.IKapBoard;
using SysaLix.IKapBoard.ClassLibrary;
using SysaLix.Common;
using SysaLix.Imaging;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;

namespace DaldeZo.ImageGrabServer.Services.IKapLinearCamera;

internal sealed class KapLinearCameraService : ServiceComponentBase, IConfigurable, ILinearCamera, IControlPanel, IBufferMonitor
{
    private ServiceContext _context;
    private readonly Factory _factory = new Factory();
    private CaptureBoard _board;
    /// <summary>
    /// Filled by OnFrameStarted and drained by FetchFrame; null until the first Start, which puts a
    /// new empty queue here each time.
    /// </summary>
    private BlockingCollection<Frame> _imageBuffers = null;
    /// <summary>
    /// One monitor per board frame buffer, rebuilt after each successful StartGrab and refreshed by
    /// Update.
    /// </summary>
    private KapBufferMonitor[] _buffers = [];
    /// <summary>
    /// Cancelled by Stop so a FetchFrame blocked on an empty queue returns at once instead of
    /// waiting out its timeout.
    /// </summary>
    private CancellationTokenSource _cts;

    public ContainerItem ContainerItem { get; }
    public KapLinearCameraConfig Config { get; } = new KapLinearCameraConfig();



    public KapLinearCameraService(ContainerItem containerItem)
    {
        ContainerItem = containerItem;
        // The service depends on no other roles and exposes only ILinearCamera.
        DependencyInterface = new RoleDependent[0];
        RoleInterfaces = new Type[] {typeof(ILinearCamera)};
    }

    public override IActionResult DoWork(ServiceContext context, CancellationToken cancellationToken)
    {
        _context = context;
        var devices = _factory.EnumerateDevice();

        if (devices.Length < 1)
        {
            context.OutputMessage("未发现采集卡", MessageLevel.Error);
            return new ActionResult(-1, "未发现采集卡");
        }

        // Valid indexes run from 0 to devices.Length - 1: with 2 boards only 0 and 1 pass, and the
        // default -1 always fails.
        if (Config.BoardIndex < 0 || Config.BoardIndex > devices.Length - 1)
        {
            context.OutputMessage("采集卡索引号不正确", MessageLevel.Error);
            return new ActionResult(-1, "采集卡索引号不正确");
        }

        var capInfo = devices[Config.BoardIndex];

        var boardResult = _factory.GetInstance(capInfo);
        if (!boardResult.Success)
        {
            context.OutputMessage("连接采集卡失败:" + boardResult.Message, MessageLevel.Error);
            return boardResult;
        }

        _board = boardResult.Data;
        var result = _board.Open();
        if (!result.Success)
        {
            context.OutputMessage("打开采集卡失败:" + result.Message, MessageLevel.Error);
            return result;
        }


        // A missing configuration file is only logged and startup goes on with the board's current
        // settings, but a file that fails to load ends DoWork with that result.
        if (!string.IsNullOrWhiteSpace(Config.ConfigFilePath))
        {
            if (!File.Exists(Config.ConfigFilePath))
            {
                context.OutputMessage("加载配置文件失败:文件不存在->" + Config.ConfigFilePath, MessageLevel.Error);
            }
            else
            {
                // The master camera waits one second before loading its file.
                if(Config.IsMaster)
                    Thread.Sleep(1000);
                result = _board.LoadConfigFile(Config.ConfigFilePath);
                if (!result.Success)
                {
                    context.OutputMessage($"加载配置文件失败:{result.Code}", MessageLevel.Error);
                    return result;
                }
            }
        }

        _board.FrameLost += OnBoardFrameLost;
        _board.FrameStarted += OnFrameStarted;

        // Trigger-end signals arrive as generic input 1 events on the configured edge and are
        // passed on through TriggerEndEvent.
        _board.GenericInput1EventEdge = Config.TriggerEndSignalEdge;
        _board.GenericInput1Event += BoardOnGenericInput1Event;
        
        context.ReportStatus(ServiceState.Running);
        // Cancellation is checked once a second, so the handlers are removed and the board closed
        // up to a second after it is requested.
        while (!cancellationToken.IsCancellationRequested)
        {
            Thread.Sleep(1000);
        }

        _board.FrameLost -= OnBoardFrameLost;
        _board.FrameStarted -= OnFrameStarted;
        _board.GenericInput1Event -= BoardOnGenericInput1Event;
        _board.Close();
        return ActionResult.OK;
    }
    
    private void BoardOnGenericInput1Event(object sender, GenericInputEventData e)
    {
        // DetectTriggerEndSignalEdge is fixed to true in the config, so every input event is
        // logged and forwarded.
        if (Config.DetectTriggerEndSignalEdge)
        {
            _context.OutputMessage($"CAM_{Index} | TriggerEnd->{e.FrameIndex} | {e.InputEdge}", MessageLevel.Trace);
            OnTriggerEndEvent(e.FrameIndex);
        }
    }

    private void OnFrameStarted(object sender, FrameEventArgs e)
    {
        // Frames are queued when they start, not when they are complete, so a fetched frame may
        // still be filling and its WaitEnd tells when it ends.
        _imageBuffers.Add(e.Frame);
        _context.OutputMessage($"CAM_{Index} | GetFrame->{e.FrameIndex}", MessageLevel.Trace);
        FrameStart?.Invoke(this, e.FrameIndex);
    }

    private void OnBoardFrameLost(object sender, LostFrameEventArgs e)
    {
        _context.OutputMessage($"FrameLost->FrameIndex:{e.FrameIndex} Lost:{_board.LostFrames}", MessageLevel.Error);
    }


    /// <summary>
    /// Every requested interface resolves to this instance.
    /// </summary>
    public override IRoleInterface GetInterface(Type interfaceType) => this;
    public IConfigData GetConfigData() => Config;


    public IActionResult ApplyConfigData()
    {
        return ActionResult.OK;
    }

    public bool IsMaster => Config.IsMaster;

    public long LostFrameCount => _board?.LostFrames ?? 0;

    public event EventHandler<long> FrameStart;
    public event EventHandler<long> TriggerEndEvent;

    public int Index => Config.Index;
    public int BoardIndex => Config?.BoardIndex ?? -1;
    public bool IsSimulator => false;
    public int ImagesInBuffer => _imageBuffers?.Count ?? 0;
    public IFrameBufferMonitor[] Buffers => _buffers;
    public int FrameQueueLength => _imageBuffers?.Count ?? 0;

    public int FramesInBufferCount => _imageBuffers.Count;


    private void OnTriggerEndEvent(long frameIndex)
    {
        TriggerEndEvent?.Invoke(this, frameIndex);
    }

    public ActionResultValue FetchFrame(out ILinerCameraFrame cameraFrame, int timeout)
    {
        cameraFrame = null;

        if (_imageBuffers == null)
        {
            // Before Start, sleeping for the timeout keeps a caller that polls in a loop from
            // spinning.
            if (timeout > 0)
                Thread.Sleep(timeout);
            return ActionResultValue.CreateFault(-1, "NotStarted");
        }

        // The timeout is in milliseconds. 0 returns at once and -1 waits until a frame comes or
        // Stop cancels the grab; frames queued before the stop are still handed out.
        try
        {
            // The first TryTake hands out a waiting frame without looking at the token; only on an
            // empty queue does the second one wait, throwing once Stop has cancelled.
            if (_imageBuffers.TryTake(out var frameBuffer) || _imageBuffers.TryTake(out frameBuffer, timeout, _cts.Token))
            {
                // The caller owns the wrapper; disposing it disposes the board Frame.
                cameraFrame = new KapLinearCameraFrame(frameBuffer);
                return ActionResultValue.OK;
            }
        }
        catch (OperationCanceledException)
        {
            return ActionResultValue.CreateFault(-4, "Stopped");
        }

        return ActionResultValue.CreateFault(-3, "Timeout");
    }

    public ActionResultValue Start(Configuration configuration)
    {

        // Start requires the container to be in the Running state.
        if (ContainerItem.Status != ServiceState.Running)
            return ActionResultValue.CreateFault(-1, "服务未运行");

        // Each Start gets a fresh token and an empty queue, so frames left from an earlier grab
        // are no longer handed out and a cancellation from Stop does not carry over.
        _cts?.Dispose();
        _cts = new CancellationTokenSource();
        _imageBuffers = new BlockingCollection<Frame>();
        var boardResult = _board.Open();
        if (!boardResult.Success)
            return boardResult;
        // ActiveFrameMode true maps to Logic0 and false to Logic1.
        var configure = new CameraConfiguration()
        {
            BufferCount = configuration.BufferCount,
            Width = configuration.Width,
            Height = configuration.Height,
            TriggerFrameActiveMode = configuration.ActiveFrameMode
                ? TriggerFrameActiveMode.Logic0
                : TriggerFrameActiveMode.Logic1,
            UseExternalBuffer = configuration.UseExternalBuffer,
            BufferAddress = new IntPtr[configuration.BufferCount],
        };

        // FreeRun lets the board run freely and Trigger uses the optical encoder; any other work
        // mode leaves the board trigger mode unset.
        switch (configuration.WorkMode)
        {
            case WorkMode.FreeRun:
                configure.BoardTriggerMode = BoardTriggerMode.FreeRun;
                break;
            case WorkMode.Trigger:
                configure.BoardTriggerMode = BoardTriggerMode.OpticalEncoder;
                break;
        }

        // Only an internal line trigger takes the configured integration frequency.
        switch (configuration.LineTriggerSource)
        {
            case LineTriggerSource.Internal:
                configure.IntegrationTriggerSource = IntegrationTriggerSource.Internal;
                configure.IntegrationTriggerFrequency = configuration.IntegrationTriggerFrequency;
                break;
            case LineTriggerSource.External:
                configure.IntegrationTriggerSource = IntegrationTriggerSource.External;
                break;
        }

        configure.PcieKernalBlockSize = Config.PcieKernalBlockSize;
        if (configure.UseExternalBuffer)
        {
            // Buffers allocated by an earlier Start are disposed before new ones are made.
            foreach (var item in _bufferSet.ToArray())
            {
                if(item==null) continue;
                item.Dispose();
            }

            _context.OutputMessage($"创建外部缓冲区", MessageLevel.Trace);
            // Width × 3 × Height is computed as long: 16384 wide by 50000 high needs 2,457,600,000
            // bytes, more than an int can hold.
            var bufferLength = configuration.Width * 3L * configuration.Height;
            configure.BufferAddress = new IntPtr[configuration.BufferCount];
            for (int i = 0; i < configure.BufferAddress.Length; i++)
            {
                // Only the pointer goes to the board; the HGlobalMemory stays in _bufferSet so the
                // memory lives while the board writes into it.
                var buffer =HGlobalMemory.Alloc(bufferLength);
                _bufferSet.Add(buffer);
                configure.BufferAddress[i] = buffer.Pointer;
            }

            _context.OutputMessage($"创建外部缓冲区完成", MessageLevel.Trace);
        }
        var res = _board.StartGrab(configure);
        if (res.Success)
        {
            _buffers = _board.FrameBuffers.Select(d => new KapBufferMonitor(d)).ToArray();
            _context.OutputMessage($"开始连续取图", MessageLevel.Debug);
        }

        return res;
    }

    /// <summary>
    /// Holds the unmanaged buffers passed to the board by pointer.
    /// </summary>
    private  ConcurrentBag<HGlobalMemory> _bufferSet=new ConcurrentBag<HGlobalMemory>();
    public ActionResultValue Stop()
    {
        // Without an open board (DoWork failed or has not run) there is no grab to stop.
        if (_board is null)
            return ActionResultValue.CreateFault(-1, "服务未运行");
        _context.OutputMessage($"停止连续取图", MessageLevel.Debug);
        // Cancelling first wakes any FetchFrame waiting on the queue with result -4 before the
        // board stops.
        _cts?.Cancel();
        return _board.StopGrab();
    }

    public IActionResult ShowControlPanel(ServiceContext context)
    {
        // Shows the panel modally, blocking the caller until the form closes; the form's button
        // calls Stop.
        new FormCamera(_context, this).ShowDialog();
        return ActionResult.OK;
    }

    public void Update()
    {
        // Refreshes each monitor built by the last successful Start.
        foreach (var monitor in _buffers)
        {
            monitor.Update();
        }
    }
}
