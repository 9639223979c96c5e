/*
 * Simulates a linear camera by reading raw image files from subfolders and passing them on as
 * fixed-height strips. DoWork only captures the ServiceContext and idles. Start launches a
 * background task that puts ImageBuffer items into a bounded BlockingCollection and raises
 * FrameStart, TriggerEndEvent and FrameEnd around each file, while FetchFrame takes items from
 * that queue. Stop cancels the task and waits for it, and the task then disposes any images still
 * queued. The shared BufferMonitor reports the current file's size and progress.
 */
using SysaLix.Common;
using SysaLix.Imaging;
using SysaLix.Imaging.Files;
using SysaLix.Imaging.StreamData;
using SysaLix.IKapBoard;
using SysaLix.Service;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DaldeZo.ImageGrabServer.Services.FileCamera
{
    internal sealed class FileCameraService : ServiceComponentBase, IConfigurable, ILinearCamera, IRoleInterface, IBufferMonitor
    {
        public FileCameraConfig Config { get; } = new FileCameraConfig();
        private ServiceContext? _context;
        public ContainerItem ContainerItem { get; }
        CancellationTokenSource? _cts;
        Task _task = Task.CompletedTask;
        public event EventHandler<long>? FrameStart;
        public event EventHandler<long>? TriggerEndEvent;
        /// <summary>
        /// Start creates a new queue each time, sized by _bufferCount; this stays null until the
        /// first Start.
        /// </summary>
        private BlockingCollection<ImageBuffer>? _imageBuffers = null;
        public IFrameBufferMonitor[] Buffers { get; } = new IFrameBufferMonitor[] { new BufferMonitor() };
        /// <summary>
        /// Read only when Start builds the queue, so a new value takes effect from the next Start.
        /// </summary>
        private int _bufferCount = 1;

        public FileCameraService(ContainerItem containerItem)
        {
            ContainerItem = containerItem;
            DependencyInterface = Array.Empty<RoleDependent>();
            RoleInterfaces = new[] { typeof(ILinearCamera) };
        }
        /// <summary>
        /// Stores the context that Start's task writes its messages through, reports Running, then
        /// checks the token once a second until cancellation.
        /// </summary>
        public override IActionResult DoWork(ServiceContext context, CancellationToken cancellationToken)
        {
            _context = context;
            context.ReportStatus(ServiceState.Running);
            while (!cancellationToken.IsCancellationRequested)
            {
                Thread.Sleep(1000);
            }
            return ActionResult.OK;
        }

        private class BufferMonitor : IFrameBufferMonitor
        {
            public int Width { get; set; }
            public int Height { get; set; }
            public int Lines { get; set; }
            /// <summary>
            /// Lines below 1 counts as empty, which is the state right after a new file is opened.
            /// </summary>
            public bool IsEmpty => Lines < 1;

            public bool IsTransferEnd { get; set; }

            public long FrameIndex { get; set; }
            public int FrameQueueLength { get; set; }

        }

        /// <summary>
        /// Returns this service for any requested type.
        /// </summary>
        public override IRoleInterface? GetInterface(Type interfaceType) => this;

        public IConfigData GetConfigData() => Config;

        public IActionResult ApplyConfigData()
        {
            return ActionResult.OK;
        }

        /// <summary>
        /// Returns fault -2 before any Start has created the queue, and -3 when nothing arrives
        /// within timeout milliseconds. Take moves the bitmap out of the dequeued item, so the
        /// returned frame now owns it; the frame time is passed as 0.
        /// </summary>
        public ActionResultValue FetchFrame(out ILinerCameraFrame? cameraFrame, int timeout)
        {
            cameraFrame = null;
            if (_imageBuffers == null) return ActionResultValue.CreateFault(-2, "imageBuffers Null");
            if (!_imageBuffers.TryTake(out var cachedData, timeout)) return ActionResultValue.CreateFault(-3, "Timeout");
            cameraFrame = new CameraFrame(cachedData.Take(), cachedData.FrameIndex, cachedData.TimeStamp, 0, cachedData.Lines);
            return ActionResultValue.OK;
        }

        public ActionResultValue Start(Configuration configuration)
        {
            // Calling Start while the task is running does nothing and still returns OK.
            if (!_task.IsCompleted) return ActionResultValue.OK;
            // The previous token source belongs to a task that has already completed, so it is
            // disposed before being replaced.
            _cts?.Dispose();
            _cts = new CancellationTokenSource();

            _task = Task.Run(() =>
            {
                _context.OutputMessage("启动文件相机", MessageLevel.Info);
                // Starts at -1 so the first file found gets frame index 0. It keeps counting
                // across folders and repeated passes.
                int frameIndex = -1;
                _imageBuffers = new BlockingCollection<ImageBuffer>(_bufferCount);
                try
                {

                    var monitor = Buffers[0] as BufferMonitor;
                    int repeatCount = Config.RepeatCount;
                    while (!_cts.IsCancellationRequested)
                    {
                        // Subfolders are visited in the order Directory.GetDirectories returns
                        // them. A folder without ImageFileName is skipped and uses no frame index.
                        foreach (string dir in Directory.GetDirectories(Config.FolderPath))
                        {
                            try
                            {
                                string filepath = Path.Combine(dir, Config.ImageFileName);
                                if (!File.Exists(filepath))
                                {
                                    continue;
                                }
                                frameIndex++;
                                if (Config.EnableOutputMessage) _context.OutputMessage("File->" + filepath, MessageLevel.Trace);
                                // FrameStart fires before the file is opened, so a file that fails
                                // to open raises FrameStart but not FrameEnd.
                                OnFrameStart(frameIndex);
                                using var reader = FileHelper.OpenLBTRawFileStream(filepath);

                                monitor.Width = reader.Width;
                                monitor.Height = reader.Height;
                                // Progress is reset for each file before its first strip.
                                monitor.Lines = 0;
                                monitor.IsTransferEnd = false;

                                // With slicing on, SliceY cuts the image rectangle into strips of
                                // StrideHeight lines; otherwise the whole image is one strip.
                                var rects = Config.EnableSlice ? reader.GetRect().SliceY(Config.StrideHeight) : new[] { reader.GetRect() };
                                foreach (var rect in rects)
                                {
                                    if (_cts.IsCancellationRequested) return;
                                    //切片异常检测
                                    IBitmapData bitmapData;
                                    // A strip shorter than StrideHeight, such as a 200-line
                                    // remainder, is copied into a bitmap StrideHeight lines tall
                                    // so every queued bitmap has the same height. The real line
                                    // count goes into the ImageBuffer as rect.Height.
                                    if (rect.Height < Config.StrideHeight)
                                    {
                                        bitmapData = new BitmapData(reader.Width, Config.StrideHeight, reader.PixelFormat, true);
                                        reader.CopyPixelsTo(bitmapData, rect);
                                    }
                                    else
                                    {
                                        bitmapData = reader.CloneData(rect);
                                    }

                                    // The strip's B edge is published as the number of lines
                                    // transferred so far.
                                    monitor.Lines = rect.B;
                                    ImageBuffer item = new ImageBuffer(bitmapData, frameIndex, DateTime.Now, 0, rect.Height, DateTime.Now);
                                    // Retries every 100 ms while the queue is full, so a slow
                                    // consumer holds back the producer. On cancellation, the item
                                    // that never entered the queue is disposed here.
                                    while (!_imageBuffers.TryAdd(item, 100))
                                    {
                                        if (_cts.IsCancellationRequested)
                                        {
                                            item.Dispose();
                                            // Returning here still disposes the reader through its
                                            // using declaration and still runs the outer finally.
                                            return;
                                        }
                                    }
                                }
                                // Raised only after all strips of the file are queued. The monitor
                                // is then marked as transfer-ended and FrameEnd is raised.
                                TriggerEndEvent?.Invoke(this, frameIndex);
                                monitor.IsTransferEnd = true;
                                OnFrameEnd(frameIndex);
                            }
                            catch (Exception ex)
                            {
                                // A failure in one folder is logged and the scan moves on to the
                                // next folder.
                                _context.OutputMessage(ex.ToString(), MessageLevel.Error);
                            }
                            // Pauses one second between folders, and skips the pause once
                            // cancellation is requested.
                            if (!_cts.IsCancellationRequested) Thread.Sleep(1000);
                        }
                        // With Repeat set, the folder scan runs again while the post-decremented
                        // count is still positive, which gives RepeatCount extra passes.
                        if (Config.Repeat && repeatCount-- > 0) continue;

                        // After the last pass the task blocks until Stop cancels it, so the files
                        // are not replayed again within one Start. The while condition then ends
                        // the loop.
                        _cts.Token.WaitHandle.WaitOne();
                    }
                }
                catch (Exception ex)
                {
                    _context.OutputMessage(ex.ToString(), MessageLevel.Error);
                }
                finally
                {
                    // Drains the queue and disposes every image that no consumer took.
                    while (_imageBuffers.Count > 0)
                    {
                        if (_imageBuffers.TryTake(out var item))
                            item.Dispose();
                    }
                    _context.OutputMessage("文件相机停止", MessageLevel.Info);
                }
            });

            return ActionResultValue.OK;
        }
        public ActionResultValue Stop()
        {
            _cts?.Cancel();
            // Blocks until the producer task ends, which can take up to the current one-second
            // sleep. Before any Start, _task is already completed and this returns at once.
            _task.Wait();
            return ActionResultValue.OK;
        }

        public IActionResult SetBufferCount(int bufferCount)
        {
            // Refused with -1 while the producer task is running.
            if (!_task.IsCompleted) return new ActionResult(-1, "Task Is Not Completed");
            _bufferCount = bufferCount;
            return ActionResult.OK;
        }

        public long LostFrameCount { get; private set; }
        public int BoardIndex => Config.Index;
        public bool IsSimulator => true;
        /// <summary>
        /// ImagesInBuffer and FrameQueueLength both report the queue length, and both are 0 before
        /// the first Start.
        /// </summary>
        public int ImagesInBuffer => _imageBuffers?.Count ?? 0;

        public bool IsMaster => Config.IsMaster;
        public int Index => Config.Index;

        public void Update()
        {

        }
        private void OnFrameEnd(long e)
        {
            FrameEnd?.Invoke(this, e);
        }

        private void OnFrameStart(long e)
        {
            FrameStart?.Invoke(this, e);
        }
        /// <summary>
        /// Always 0 for this simulator.
        /// </summary>
        public int FramesInBufferCount => 0;
        public int FrameQueueLength => _imageBuffers?.Count ?? 0;
        public event EventHandler<long>? FrameEnd;
    }

    /// <summary>
    /// A value type that pairs a bitmap with its frame data. Copies share the same bitmap
    /// reference, so Take clears the field only in the copy it is called on.
    /// </summary>
    internal struct ImageBuffer : IDisposable
    {
        private SysaLix.Imaging.IBitmapData? _image;
        public long FrameIndex { get; }
        public DateTime TimeStamp { get; }
        public int FrameTime { get; }

        public int Lines { get; }
        public DateTime DateTime { get; }
        public ImageBuffer(IBitmapData imageBuffer, long frameIndex, DateTime timeStamp, int frameTime, int lines, DateTime dateTime)
        {
            _image = imageBuffer;
            FrameIndex = frameIndex;
            TimeStamp = timeStamp;
            FrameTime = frameTime;
            Lines = lines;
            DateTime = dateTime;
        }

        /// <summary>
        /// Hands the bitmap out once and clears the field, so a later Dispose on this copy leaves
        /// the handed-out bitmap alone.
        /// </summary>
        public IBitmapData? Take()
        {
            if (_image == null) return null;
            var image = _image;
            _image = null;
            return image;
        }

        public IBitmapData? Peek() => _image;

        /// <summary>
        /// Disposes the bitmap only if it has not been taken.
        /// </summary>
        public void Dispose()
        {
            _image?.Dispose();
        }
    }
}
