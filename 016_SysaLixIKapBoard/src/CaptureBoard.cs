/*
 * Drives one capture board through a native library. Open gets a handle and starts a per-board
 * log. StartGrab sets the image size, buffer ring and trigger settings, registers native callbacks
 * and starts a background worker before asking the board to grab. The callbacks and the worker
 * share _frameIndex: the grab-start callback sets it to 0, which releases the worker, and the
 * grab-stop callback sets it back to -1. The worker walks the ring in frame order and raises
 * FrameStarted for each frame. StopGrab cancels the worker, Close unregisters callbacks and closes
 * the handle, and Dispose does both after freeing the buffers.
 */
using SysaLix.Common;
using SysaLix.Imaging;
using SysaLix.IKapBoard.ClassLibrary;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace SysaLix.IKapBoard
{
    using IKapBoard = SysaLix.IKapBoard.ClassLibrary.IKapBoard;

    public sealed class CaptureBoard : IDisposable
    {
        /// <summary>
        /// Native calls report success with this code; any other return value is passed to
        /// GetResult(int) and becomes a fault.
        /// </summary>
        private const int SuccessCode = 1;
        private static readonly DeviceType _deviceType = DeviceType.PCIE;
        /// <summary>
        /// Handle value that marks a failed open and, after a successful Close, a closed board;
        /// Close and GetResult(IntPtr) compare against it.
        /// </summary>
        private static readonly IntPtr _invalidate = new IntPtr(-1);
        private readonly CaptureBoardInfo _info;
        private IntPtr _handle;

        /// <summary>
        /// The frame-lost callback raises this count through Interlocked, and both the grab-start
        /// and grab-stop callbacks reset it to 0.
        /// </summary>
        private long _frameLost;

        private readonly List<FrameBuffer> _frameBuffers = new List<FrameBuffer>();
        /// <summary>
        /// Modulus that maps a frame index to its buffer: with 4 buffers, frame 6 goes to buffer 2.
        /// </summary>
        private int _frameBufferCount;
        /// <summary>
        /// The worker reads this token once when it starts, so StartGrab and Dispose cancel it and
        /// join the thread before disposing buffers.
        /// </summary>
        private CancellationTokenSource _cts;
        private Thread _grabTask;
        /// <summary>
        /// Holds only callbacks whose native registration succeeded, so ClearCallback unregisters
        /// exactly those.
        /// </summary>
        private readonly List<RegisterEvent> _callbacks = new List<RegisterEvent>();
        private Logger _logger;
        private readonly Stopwatch _stopWatch = new Stopwatch();
        /// <summary>
        /// Frame the worker is handling, where -1 means no grab is running and the worker idles.
        /// The grab callbacks write it, and the worker increments it.
        /// </summary>
        private long _frameIndex = -1;
        /// <summary>
        /// Frame the worker created last; the line-end callback stamps its Timestamp.
        /// </summary>
        private Frame _currentFrame;

        /// <summary>
        /// Requested edges; they apply only when StartGrab registers callbacks, which copies them
        /// into the private fields below.
        /// </summary>
        public InputEdge GenericInput1EventEdge { get; set; } = InputEdge.RISING_EDGE;
        public InputEdge GenericInput2EventEdge { get; set; } = InputEdge.RISING_EDGE;

        /// <summary>
        /// Edge captured at registration and reported with each input event, so changing the public
        /// property mid-grab does not change what is reported.
        /// </summary>
        private InputEdge _genericInput_1_Edge = InputEdge.RISING_EDGE;
        private InputEdge _genericInput_2_Edge = InputEdge.RISING_EDGE;

        /// <summary>
        /// FrameBuffers is a read-only view over the same list, so it reflects every rebuild
        /// StartGrab does.
        /// </summary>
        internal CaptureBoard(CaptureBoardInfo info)
        {
            _info = info;
            Index = (int)info.Index;
            Name = info.Name;
            FrameBuffers = _frameBuffers.AsReadOnly();
        }


        public int Index { get; }
        public string Name { get; }


        /// <summary>
        /// 返回是否已打开
        /// </summary>
        public bool IsOpen { get; private set; }

        /// <summary>
        /// 获取丢失的帧个数
        /// </summary>
        public long LostFrames => _frameLost;

        public IReadOnlyList<FrameBuffer> FrameBuffers { get; }

        /// <summary>
        /// 打开采集卡
        /// </summary>
        public ActionResultValue Open()
        {
            // A second call on an open board returns OK without reopening.
            if (IsOpen) return ActionResultValue.OK;
            // The log folder is relative to the current directory, one per board index. The logger
            // is created on the first Open and kept on reopen.
            DirectoryInfo logDirectory = Directory.CreateDirectory(Path.Combine("Logs", $"Camera{Index}"));
            if (_logger == null) _logger = Logger.StartNew(Path.Combine(logDirectory.FullName, $"{DateTime.Now:yyyyMMddHHmmss}.log"));

            _handle = IKapBoard.IKapOpen((uint)_deviceType, _info.Index);
            // IKapOpen signals failure by returning the -1 handle, which GetResult(IntPtr) turns
            // into a fault carrying the native error code.
            var ack = GetResult(_handle, "采集卡打开失败");
            if (!ack.Success) return ack;
            IsOpen = true;

            return ack;
        }

        /// <summary>
        /// 关闭采集卡
        /// </summary>
        public ActionResultValue Close()
        {
            // Nothing to do once the handle holds the closed marker.
            if (_handle == _invalidate) return ActionResultValue.OK;
            // Callbacks are unregistered while the handle is still valid.
            ClearCallback();
            var code = IKapBoard.IKapClose(_handle);
            // On failure, the handle and IsOpen stay as they were, so Close can be called again.
            if (code == SuccessCode)
            {
                _handle = _invalidate;
                IsOpen = false;
            }

            return GetResult(code);
        }



        /// <summary>
        /// 开始图像采集
        /// </summary>
        public ActionResultValue StartGrab(CameraConfiguration setting)
        {
            // The logger used next exists only after Open.
            if (!IsOpen) return ActionResultValue.CreateFault(-1, "NotOpen");

            _logger.WriteLine($"StartGrab");

            int code = 0;
            int isGrabbing = -1;
            // Refuses to reconfigure while the board reports it is still grabbing.
            code = IKapBoard.IKapGetInfo(_handle, (uint)IKAPBOARD.IKP_ISGRABBING, ref isGrabbing);
            if (code != SuccessCode) return GetResult(code);
            if (isGrabbing == 1) return ActionResultValue.CreateFault(-1, "采集卡正在采集图像");

            // An earlier worker is stopped before the buffers it follows are disposed.
            _cts?.Cancel();
            _grabTask?.Join();

            foreach (var buffer in _frameBuffers)
            {
                buffer.Dispose();
            }
            _frameBuffers.Clear();

            int bufferCount = setting.BufferCount;
            int width = setting.Width;
            int height = setting.Height;


            // Each native setting below returns on the first failure code, and the settings
            // applied so far stay in place.
            code = IKapBoard.IKapSetInfo(_handle, (uint)IKAPBOARD.IKP_IMAGE_WIDTH, width);
            if (code != SuccessCode) return GetResult(code);

            code = IKapBoard.IKapSetInfo(_handle, (uint)IKAPBOARD.IKP_IMAGE_HEIGHT, height);
            if (code != SuccessCode) return GetResult(code);



            int imageType = 0;
            // Pixel type and bit depth are read back from the board, not taken from the
            // configuration, and every FrameBuffer receives them.
            code = IKapBoard.IKapGetInfo(_handle, (uint)IKAPBOARD.IKP_IMAGE_DEPTH_PIXEL, ref imageType);
            if (code != SuccessCode) return GetResult(code);

            int imageDepth = 0;
            code = IKapBoard.IKapGetInfo(_handle, (uint)IKAPBOARD.IKP_IMAGE_DEPTH_BITS, ref imageDepth);
            if (code != SuccessCode) return GetResult(code);

            code = IKapBoard.IKapSetInfo(_handle, (uint)IKAPBOARD.IKP_TRANSFER_NUMPLANES, 2);
            if (code != SuccessCode) return GetResult(code);

            code = IKapBoard.IKapSetInfo(_handle, (uint)IKAPBOARD.IKP_TRANSFER_PLANE_CHANNEL0, 0);
            if (code != SuccessCode) return GetResult(code);


            // Stored before the native call so the worker's modulus matches the ring size
            // requested here.
            _frameBufferCount = bufferCount;
            code = IKapBoard.IKapSetInfo(_handle, (uint)IKAPBOARD.IKP_FRAME_COUNT, bufferCount);
            if (code != SuccessCode) return GetResult(code);

            if (setting.UseExternalBuffer)
            {
                // External buffers need one non-zero address per frame buffer. A missing or
                // wrong-length array gives -2 and a zero address gives -3, by which point the
                // frame count is already set.
                if (setting.BufferAddress == null || setting.BufferAddress.Length != setting.BufferCount)
                    return ActionResultValue.CreateFault(-2, "BufferAddress Count NotMatched");
                if (Array.FindIndex(setting.BufferAddress, d => d == IntPtr.Zero) > -1) return ActionResultValue.CreateFault(-3, "BufferAddress Zero");

                for (int i = 0; i < setting.BufferCount; i++)
                {
                    code = IKapBoard.IKapSetBufferAddress(_handle, i, setting.BufferAddress[i]);
                    if (code != SuccessCode) return GetResult(code);
                }
            }

            // Each FrameBuffer reads its address once, so the buffers are made after any external
            // address is set.
            for (int i = 0; i < bufferCount; i++)
            {
                _frameBuffers.Add(new FrameBuffer(_logger, _handle, i, width, height, (ImageType)imageType, imageDepth));
            }

            code = IKapBoard.IKapSetInfo(_handle, (uint)IKAPBOARD.IKP_FRAME_BUFFER_ADDRESS, -1);
            if (code != SuccessCode) return GetResult(code);

            code = IKapBoard.IKapSetInfo(_handle, (uint)IKAPBOARD.IKP_LAST_FRAME_MODE, 1);
            if (code != SuccessCode) return GetResult(code);


            //  触发模式
            code = IKapBoard.IKapSetInfo(_handle, (uint)IKAPBOARD.IKP_TRIGGER_FRAME_ACTIVE, (int)setting.TriggerFrameActiveMode);
            if (code != SuccessCode) return GetResult(code);

            code = IKapBoard.IKapSetInfo(_handle, (uint)IKAPBOARD.IKP_ACQISITION_TRIGGER_MODE, (int)setting.BoardTriggerMode);
            if (code != SuccessCode) return GetResult(code);

            code = IKapBoard.IKapSetInfo(_handle, (uint)TriggerBoardEnum.IND_TRIGGER_LINE_FREQ, setting.IntegrationTriggerFrequency);
            if (code != SuccessCode) return GetResult(code);

            code = IKapBoard.IKapSetInfo(_handle, (uint)TriggerBoardEnum.IND_TRIGGER_SOURCE, (int)setting.IntegrationTriggerSource);
            if (code != SuccessCode) return GetResult(code);

            // pcie = chunk_mode_block_size (bytesize)
            code = IKapBoard.IKapSetInfo(_handle, (uint)IKAPBOARD.IKP_PCI_KERNAL_BLOCKSIZE, setting.PcieKernalBlockSize);
            if (code != SuccessCode) return GetResult(code);

            // Callbacks are in place before the worker starts and before the board grabs, so the
            // grab-start callback that releases the worker cannot be missed.
            RegisterCallback();

            // The previous source was cancelled and its thread joined above, so disposing it here
            // is done after its worker has ended; the new worker reads the new token.
            _cts?.Dispose();
            _cts = new CancellationTokenSource();
            // Starts before IKapStartGrab and idles while _frameIndex is -1, until the grab-start
            // callback sets it to 0.
            _grabTask = new Thread(GrabThread) { IsBackground = true };
            _grabTask.Start();

            code = IKapBoard.IKapStartGrab(_handle, 0);
            // On failure the new worker is cancelled but not joined, the callbacks are
            // unregistered, and the buffers stay allocated until the next StartGrab or Dispose
            // frees them.
            if (code != SuccessCode)
            {
                _cts.Cancel();
                ClearCallback();
                return GetResult(code);
            }
            else
            {
                return ActionResultValue.OK;
            }
        }

        public ActionResultValue StopGrab()
        {
            // Cancelling first lets the worker leave its wait loops; the thread is not joined
            // here. The grab-stop callback resets IsGrabStarted and _frameIndex.
            _cts?.Cancel();
            var code = IKapBoard.IKapStopGrab(_handle);
            var ack = GetResult(code);
            return ack;
        }

        public event EventHandler<LostFrameEventArgs> FrameLost;
        public event EventHandler<FrameEventArgs> FrameStarted;
        public event EventHandler<GenericInputEventData> GenericInput1Event;
        public event EventHandler<GenericInputEventData> GenericInput2Event;
        public bool IsGrabStarted { get; private set; } = false;

        /// <summary>
        /// For each frame, this loop picks the buffer by _frameIndex modulo the ring size and waits
        /// while that buffer is locked. It then locks the buffer, wraps it in a Frame, and polls
        /// until some buffer is transferring and this one holds at least one line. Finally it
        /// raises FrameStarted, waits for this buffer's transfer to end, and moves to the next
        /// index.
        /// </summary>
        private void GrabThread(object obj)
        {
            WriteLog("GrabThreadStart");
            CancellationToken token = _cts.Token;
            while (!token.IsCancellationRequested)
            {
                // Before the grab-start callback, or after grab-stop, the index is -1, and the
                // worker polls every 100 ms.
                if (_frameIndex < 0)
                {
                    Thread.Sleep(100);
                    continue;
                }

                _stopWatch.Restart();

                int bufferIndex = (int)(_frameIndex % _frameBufferCount);
                FrameBuffer frameBuffer = _frameBuffers[bufferIndex];

                WriteLog($"FrameIndex_{_frameIndex} BufferIndex_{bufferIndex} | NewFrame");

                var waitBufferLock = false;
                // This wait runs only while the grab is marked started; otherwise a locked buffer
                // is taken without waiting. Each wait is logged once.
                while (IsGrabStarted && !token.IsCancellationRequested)
                {
                    if (frameBuffer.Locked && !waitBufferLock)
                    {
                        waitBufferLock = true;
                        WriteLog($"FrameIndex_{_frameIndex} BufferIndex_{bufferIndex} | WaitBufferLock");
                    }

                    if (!frameBuffer.Locked)
                    {
                        break;
                    }
                    Thread.Sleep(100);
                }



                // 可能已經要求停止 GRAB, 以下代碼不再執行
                if (token.IsCancellationRequested)
                {
                    break;
                }


                //缓存帧资料
                frameBuffer.Locked = true;
                // The lock makes the worker wait on this buffer when the ring comes back to it;
                // the index records which frame the buffer holds.
                frameBuffer.CurrentFrameIndex = _frameIndex;
                _currentFrame = new Frame(_logger, Index, frameBuffer, _frameIndex);

                var waitBufReady = false;
                var waitFrameStarted = false;
                while (!token.IsCancellationRequested)
                {


                    // The frame does not count as started until the board reports some buffer
                    // transferring. This wait checks only the token, not IsGrabStarted.
                    UpdateBufferStatus(out int activeBufferIndex);

                    if (activeBufferIndex < 0)
                    {
                        if (!waitBufReady)
                        {
                            WriteLog($"FrameIndex_{_frameIndex} BufferIndex_{bufferIndex} | WaitBufferReady");
                            waitBufReady = true;
                        }
                        Thread.Sleep(50);
                        continue;
                    }

                    var status = frameBuffer.GetBufferStatus();
                    // The frame starts once its own buffer holds at least one line, even if
                    // another buffer is the active one; that mismatch is logged once.
                    if (status.Lines > 0)
                    {
                        WriteLog($"FrameIndex_{_frameIndex} BufferIndex_{bufferIndex} | WaitFrameStarted OK | {status.Lines}");
                        break;
                    }

                    if (!waitFrameStarted)
                    {
                        WriteLog($"FrameIndex_{_frameIndex} BufferIndex_{bufferIndex} | WaitFrameStarted");
                        if (activeBufferIndex != bufferIndex) WriteLog($"FrameIndex_{_frameIndex} BufferIndex_{bufferIndex} | ActiveBufferIndex({activeBufferIndex})");
                        waitFrameStarted = true;
                    }


                    Thread.Sleep(50);
                }



                // 可能已經要求停止 GRAB, 以下代碼不再執行
                if (token.IsCancellationRequested)
                {
                    break;
                }

                WriteLog($"FrameIndex_{_frameIndex} BufferIndex_{bufferIndex} | OnFrameStarted");

                OnFrameStarted(_currentFrame);

                bool wait = false;
                // A uTransfer of 0 on this buffer ends the frame; the wait also ends when the grab
                // is no longer marked started.
                while (IsGrabStarted && !token.IsCancellationRequested)
                {
                    var bufferStatus = frameBuffer.UpdateBufferStatus();
                    if (bufferStatus.uTransfer == 0)
                    {
                        WriteLog($"FrameIndex_{_frameIndex} BufferIndex_{bufferIndex} | TransferEnd");
                        break;
                    }


                    if (!wait)
                    {
                        WriteLog($"FrameIndex_{_frameIndex} BufferIndex_{bufferIndex} | WaitTransfer");
                        wait = true;
                    }
                    Thread.Sleep(100);
                }
                // The finished buffer stays locked, so when the ring wraps back to it the worker
                // waits for its release.
                _frameIndex++;
            }

            // On exit every buffer is unlocked, so the next grab starts with a free ring.
            foreach (var buffer in _frameBuffers)
            {
                buffer.Locked = false;
            }

            if (token.IsCancellationRequested) WriteLog("CancellationRequested");
            WriteLog($"GrabThreadStopped");

        }

        /// <summary>
        /// Refreshes every buffer's status and reports the highest index whose uTransfer is 1, or
        /// -1 when none is transferring.
        /// </summary>
        private void UpdateBufferStatus(out int activeBufferIndex)
        {
            activeBufferIndex = -1;
            for (int i = 0; i < FrameBuffers.Count; i++)
            {
                // 可以查看到在使用且空閒的
                FrameBuffer buf = FrameBuffers[i];
                var bufferStatus = buf.UpdateBufferStatus();
                if (bufferStatus.uTransfer == 1) activeBufferIndex = i;
            }
        }

        /// <summary>
        /// Setting _frameIndex to 0 starts the worker at buffer 0 with the loss count cleared.
        /// </summary>
        private void OnGrabStartedFunc(IntPtr param)
        {
            WriteLog("OnGrabStared Callback");
            _frameLost = 0;
            _frameIndex = 0;
            IsGrabStarted = true;
        }


        /// <summary>
        /// Registered for the frame-ready and line-end events. Reading the field once keeps the
        /// null check and the stamp on the same Frame while the worker may replace it.
        /// </summary>
        private void OnGrabLineEnd(IntPtr param)
        {
            var frame = _currentFrame;
            if (frame != null) frame.Timestamp = DateTime.Now;
        }

        /// <summary>
        /// Counts the loss and logs one symbol per buffer as a snapshot of the ring: transferring,
        /// empty or filled. The lost frame is reported as the one after the current index, so with
        /// _frameIndex at 5, listeners get 6.
        /// </summary>
        private void OnFrameLostFunc(IntPtr param)
        {
            //帧丢失回调函数
            Interlocked.Add(ref _frameLost, 1);

            StringBuilder sb = new StringBuilder($"OnFrameLost Callback | ");
            foreach (var buf in FrameBuffers)
            {
                BufferStatus bufferStatus = buf.GetBufferStatus();
                if (bufferStatus.IsTransferring)
                {
                    sb.Append($"♦");
                }
                else
                {
                    sb.Append(bufferStatus.IsEmpty ? $"□" : "■");
                }
            }
            WriteLog($"{sb.ToString()}");
            OnFrameLost(Interlocked.Read(ref _frameIndex) + 1);
        }


        private void OnGenericInputFunc(IntPtr param)
        {
            // The registration parameter carries the input number, so one callback serves both
            // inputs; other values are ignored.
            var input = (InputEnum)(int)param;
            switch (input)
            {
                case InputEnum.GenericInput_1:
                    GenericInput1Event?.Invoke(this, new GenericInputEventData(_genericInput_1_Edge, _frameIndex));
                    WriteLog($"FrameIndex_{_frameIndex} GenericInput1Event {_genericInput_1_Edge}");
                    break;

                case InputEnum.GenericInput_2:
                    GenericInput2Event?.Invoke(this, new GenericInputEventData(_genericInput_2_Edge, _frameIndex));
                    WriteLog($"FrameIndex_{_frameIndex} GenericInput2Event {_genericInput_2_Edge}");
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Setting the index to -1 sends the worker back to idle polling, and clearing
        /// IsGrabStarted ends its lock and transfer waits.
        /// </summary>
        private void OnGrabStoppedFunc(IntPtr param)
        {
            WriteLog("OnGrabStopped Callback");
            IsGrabStarted = false;
            _frameIndex = -1;
            _frameLost = 0;
        }

        /// <summary>
        /// Used for IKapOpen. Any handle other than the -1 marker is success; otherwise the last
        /// error code becomes both the fault code and part of the message.
        /// </summary>
        private static ActionResultValue GetResult(IntPtr handle, string op = null)
        {
            if (handle != _invalidate) return ActionResultValue.OK;
            IKapBoard.IKAPERRORINFO err = new IKapBoard.IKAPERRORINFO();
            IKapBoard.IKapGetLastError(ref err, false);
            return ActionResultValue.CreateFault((int)err.uErrorCode, $"{op}[0x{err.uErrorCode:x8}]");
        }

        /// <summary>
        /// Used for int-returning calls. The fault keeps the returned code, and its message adds
        /// the last error's board index and code in hex.
        /// </summary>
        private ActionResultValue GetResult(int code, string op = null)
        {
            if (code == SuccessCode) return ActionResultValue.OK;
            IKapBoard.IKAPERRORINFO err = new IKapBoard.IKAPERRORINFO();
            IKapBoard.IKapGetLastError(ref err, false);
            return ActionResultValue.CreateFault(code, $"{err.uBoardIndex}->{op} [0x{err.uErrorCode:x8}]");
        }

        ///<summary>
        /// 加载配置文件
        ///</summary>
        public ActionResultValue LoadConfigFile(string vlcfFilePath)
        {
            // Any result other than success becomes a fault carrying the last error details.
            int res = IKapBoard.IKapLoadConfigurationFromFile(_handle, vlcfFilePath);
            if (res != SuccessCode) return GetResult(res);
            return ActionResultValue.OK;
        }


        /// <summary>
        /// The four grab callbacks are always registered, and a generic-input callback only for an
        /// input event that has a subscriber right now; later subscriptions take effect at the next
        /// StartGrab.
        /// </summary>
        private void RegisterCallback()
        {
            // IKapBoard事件回调
            RegisterCallback(
                CallBackEvents.IKEvent_GrabStart,
                OnGrabStartedFunc);
            RegisterCallback(
                CallBackEvents.IKEvent_GrabStop,
                OnGrabStoppedFunc);
            RegisterCallback(
                CallBackEvents.IKEvent_FrameLost,
                OnFrameLostFunc);
            RegisterCallback(
                CallBackEvents.IKEvent_FrameReady | CallBackEvents.IKEvent_GrabLineEnd,
                OnGrabLineEnd);

            if (GenericInput1Event != null)
            {
                _genericInput_1_Edge = GenericInput1EventEdge;
                // The native event id is the edge's numeric value plus 2 for input 1 and plus 4
                // for input 2, so the chosen edge selects which event is registered.
                RegisterCallback(
                    (CallBackEvents)((uint)GenericInput1EventEdge + 2),
                    OnGenericInputFunc, new IntPtr((int)InputEnum.GenericInput_1));
            }

            if (GenericInput2Event != null)
            {
                _genericInput_2_Edge = GenericInput2EventEdge;
                RegisterCallback(
                    (CallBackEvents)((uint)GenericInput2EventEdge + 4),
                    OnGenericInputFunc, new IntPtr((int)InputEnum.GenericInput_2));
            }
        }


        /// <summary>
        /// Records the event only when native registration succeeds. The function pointer stays
        /// valid only while its delegate is alive, and each method-group argument creates a new
        /// delegate.
        /// </summary>
        private void RegisterCallback(CallBackEvents @event, IKapCallBack callBack, IntPtr param = default)
        {
            if (IKapBoard.IKapRegisterCallback(_handle, (uint)@event, Marshal.GetFunctionPointerForDelegate(callBack),
                param) == SuccessCode)
                _callbacks.Add(new RegisterEvent(@event, callBack));
        }

        /// <summary>
        /// Unregisters by event id through the current handle, then forgets every entry whether or
        /// not each unregister succeeded.
        /// </summary>
        private void ClearCallback()
        {
            foreach (RegisterEvent register in _callbacks)
                IKapBoard.IKapUnRegisterCallback(_handle, (uint)register.Event);

            _callbacks.Clear();
        }

        private void WriteLog(string content)
        {
            // Does nothing before the first Open, when no logger exists.
            _logger?.WriteLine(content);
        }

        #region FrameLost

        private void OnFrameLost(long frameIndex)
        {
            // Raised from inside the frame-lost callback, with the index computed there.
            FrameLost?.Invoke(this, new LostFrameEventArgs(frameIndex));
        }

        #endregion FrameLost

        #region FrameStarted

        private void OnFrameStarted(Frame frame)
        {
            // Raised on the worker thread once the buffer has its first lines; the worker waits
            // for the transfer only after every handler returns.
            FrameStarted?.Invoke(this, new FrameEventArgs(frame));
        }


        #endregion
        #region ~

        /// <summary>
        /// 关闭相机客户端对象
        /// </summary>
        public void Dispose()
        {
            // Same order as in StartGrab: cancel, join, then dispose the buffers. Close runs after
            // the logger is gone and writes no log.
            _cts?.Cancel();
            _grabTask?.Join();

            // 释放帧缓存类对象
            foreach (var buffer in _frameBuffers)
                buffer.Dispose();
            _frameBuffers.Clear();

            _logger?.Dispose();
            Close();
            // The finalizer would dispose the logger a second time.
            GC.SuppressFinalize(this);
        }

        ~CaptureBoard()
        {
            // Only the handle: at exit the logger's writer thread no longer runs, and waiting for
            // it in Dispose would keep the program from ending.
            Close();
        }

        #endregion
    }
}
