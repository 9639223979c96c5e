using SysaLix.Briterio.Utility;
using SysaLix.Common;
using SysaLix.Imaging;
using SysaLix.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DaldeZo.ImageGrabServer.Services.CameraArray
{
    /// <summary>
    /// 相机阵列服务：取容器中前 CameraArrayCount 个线阵相机（按 Index 排序），把各相机的帧拼接成
    /// 条带（条带高度行之后接着下一条带开头的重叠行）。收到触发结束信号后来了更新的帧，或所有相机在
    /// 超时时间内都没有新帧时，当前板子结束。
    /// </summary>
    internal sealed class CameraArrayService : ServiceComponentBase, IConfigurable, ICameraArrayService
    {
        private ServiceContext _context;
        private ILinearCamera[] _cameras = Array.Empty<ILinearCamera>();
        // 已启动的相机：停止时只停这些（未打开采集卡的相机没有可停的）
        private readonly HashSet<ILinearCamera> _started = new HashSet<ILinearCamera>();
        private CancellationTokenSource _cts;
        private Task _task = Task.CompletedTask;
        private CameraArrayContext _board;
        private int _stripHeight;
        private int _overlap;
        private int _boardCount;

        public ContainerItem ContainerItem { get; }
        public CameraArrayConfig Config { get; } = new CameraArrayConfig();
        public IReadOnlyList<ILinearCamera> Cameras => _cameras;

        public event EventHandler<ICameraArrayContext> ContextCreated;
        public event EventHandler<CameraArrayStrips> StripsReady;
        public event EventHandler<ICameraArrayContext> ContextFinished;

        public CameraArrayService(ContainerItem containerItem)
        {
            ContainerItem = containerItem;
            DependencyInterface = Array.Empty<RoleDependent>();
            RoleInterfaces = new[] { typeof(ICameraArrayService) };
        }

        public override IActionResult DoWork(ServiceContext context, CancellationToken cancellationToken)
        {
            _context = context;
            var cs = ((IServiceQuery)context.ServiceContainer).QueryService(typeof(ILinearCamera));
            _cameras = cs.Select(d => (ILinearCamera)d.ServiceInstance).Take(Config.CameraArrayCount)
                .OrderBy(d => d.Index).ToArray();
            if (_cameras.Length < Config.CameraArrayCount)
            {
                context.OutputMessage($"相机配置不正确->{_cameras.Length}/{Config.CameraArrayCount}", MessageLevel.Error);
                return new ActionResult(-1, "相机配置不正确");
            }
            context.ReportStatus(ServiceState.Running);
            while (!cancellationToken.IsCancellationRequested)
            {
                Thread.Sleep(1000);
            }
            Stop();
            return ActionResult.OK;
        }

        public override IRoleInterface GetInterface(Type interfaceType) => this;

        public IConfigData GetConfigData() => Config;

        public IActionResult ApplyConfigData() => ActionResult.OK;

        public IActionResult Start(int stripHeight, int overlap)
        {
            if (ContainerItem.Status != ServiceState.Running) return new ActionResult(-3, $"服务[{ContainerItem.Name}]未就绪");
            if (!_task.IsCompleted) return ActionResult.OK;
            _stripHeight = stripHeight;
            _overlap = overlap;
            var configuration = new Configuration
            {
                Width = Config.ImageWidth,
                Height = Config.ImageHeight,
                BufferCount = Config.CameraBufferCount,
                WorkMode = WorkMode.Trigger,
                FrameTriggerSource = Config.FrameTriggerSource,
                LineTriggerSource = Config.LineTriggerSource,
                UseExternalBuffer = Config.UseExternalBuffer,
            };
            foreach (var camera in _cameras)
            {
                camera.TriggerEndEvent += OnTriggerEnd;
                var result = camera.Start(configuration);
                if (!result.Success)
                {
                    _context.OutputMessage($"相机启动失败->CAM_{camera.Index}:{result.Message}", MessageLevel.Error);
                    Stop();
                    return result;
                }
                _started.Add(camera);
            }
            _cts = new CancellationTokenSource();
            var token = _cts.Token;
            _task = Task.Factory.StartNew(() => Work(token), TaskCreationOptions.LongRunning);
            _context.OutputMessage("开始采集");
            return ActionResult.OK;
        }

        public IActionResult Stop()
        {
            _cts?.Cancel();
            _task.Wait();
            foreach (var camera in _cameras)
            {
                camera.TriggerEndEvent -= OnTriggerEnd;
                if (_started.Remove(camera)) camera.Stop();
            }
            return ActionResult.OK;
        }

        private void OnTriggerEnd(object sender, long frameIndex)
        {
            var camera = (ILinearCamera)sender;
            if (Config.UseMasterEventOnly && !camera.IsMaster) return;
            _board?.SetTriggerEnd(frameIndex, DateTime.Now);
        }

        private int MasterIndex => Math.Max(0, Array.FindIndex(_cameras, d => d.IsMaster));

        private void Work(CancellationToken token)
        {
            int timeout = Config.WorkingMode == WorkingMode.SmallFrame ? Config.SmallFrameTimeout : Config.LargeFrameTimeout;
            var ready = _cameras.Select(_ => new Queue<IBitmapData>()).ToArray();
            try
            {
                while (!token.IsCancellationRequested)
                {
                    bool fetched = false;
                    for (int i = 0; i < _cameras.Length; i++)
                    {
                        if (!_cameras[i].FetchFrame(out ILinerCameraFrame frame, timeout)) continue;
                        fetched = true;
                        using (frame)
                        {
                            // 触发结束信号之后的帧属于下一块板
                            if (_board != null && _board.IsTriggerEnd && frame.FrameIndex > _board.TriggerEndFrameIndex)
                                EndBoard(ready, false);
                            // 帧在开始时即取到，采集卡的帧结束后才有时间戳：板的开始时间取其第一帧取到的时间
                            if (_board == null) BeginBoard(DateTime.Now);
                            // 帧可能长于超时：等到帧结束或停止采集
                            while (!frame.WaitEnd(timeout) && !token.IsCancellationRequested) { }
                            AddFrame(_board.LargeFrames[i], frame, ready[i]);
                        }
                    }
                    if (_board == null) continue;
                    // 每个相机都有一条完整条带时交出一行
                    while (ready.All(q => q.Count > 0))
                        OnStrips(ready.Select(q => q.Dequeue()).ToArray());
                    if (!fetched) EndBoard(ready, false);
                }
            }
            catch (Exception ex)
            {
                _context.OutputMessage(ex.ToString(), MessageLevel.Error);
            }
            if (_board != null) EndBoard(ready, true);
        }

        private IBitmapData NewStrip() => new BitmapData(Config.ImageWidth, _stripHeight + _overlap, PixelFormatInfo.BGR_8U, true);

        private void BeginBoard(DateTime timeStamp)
        {
            _board = new CameraArrayContext(_boardCount++, _cameras.Length, MasterIndex);
            for (int i = 0; i < _cameras.Length; i++)
                _board.SetImage(i, NewStrip());
            _board.SetTriggerStarted(timeStamp);
            ContextCreated?.Invoke(this, _board);
        }

        /// <summary>
        /// 把帧的有效行拷入相机的条带，条带满时放入就绪队列，其末尾的重叠行拷作下一条带的开头；超过最大高度的行丢弃
        /// </summary>
        private void AddFrame(LargeFrame large, ILinerCameraFrame frame, Queue<IBitmapData> ready)
        {
            var image = frame.Image;
            IBitmapData converted = null;
            if (image.PixelFormat != PixelFormatInfo.BGR_8U)
                image = converted = image.Convert(PixelFormatInfo.BGR_8U);
            try
            {
                int lines = Math.Min(Math.Min(frame.Lines, image.Height), Config.MaxHeight - large.Lines);
                int width = Math.Min(image.Width, Config.ImageWidth);
                int y = 0;
                while (y < lines)
                {
                    int n = Math.Min(lines - y, _stripHeight + _overlap - large.StripLines);
                    image.CopyPixelsTo(large.Image, new Rect(0, y, width, n), 0, large.StripLines);
                    large.StripLines += n;
                    large.Lines += n;
                    y += n;
                    if (large.StripLines == _stripHeight + _overlap)
                    {
                        var next = NewStrip();
                        large.Image.CopyPixelsTo(next, new Rect(0, _stripHeight, Config.ImageWidth, _overlap), 0, 0);
                        ready.Enqueue(large.Image);
                        large.Image = next;
                        large.StripLines = _overlap;
                    }
                }
            }
            finally
            {
                converted?.Dispose();
            }
        }

        /// <summary>
        /// 交出剩余条带（不满的条带下部为空白，缺少的相机为 null），结束当前板
        /// </summary>
        private void EndBoard(Queue<IBitmapData>[] ready, bool canceled)
        {
            var board = _board;
            for (int i = 0; i < _cameras.Length; i++)
            {
                var large = board.LargeFrames[i];
                if (large.StripLines > 0)
                {
                    ready[i].Enqueue(large.Image);
                    large.Image = null;
                }
                large.IsFinished = true;
            }
            while (ready.Any(q => q.Count > 0))
                OnStrips(ready.Select(q => q.Count > 0 ? q.Dequeue() : null).ToArray());
            _board = null;
            if (canceled) board.Cancel();
            else board.Finish();
            ContextFinished?.Invoke(this, board);
        }

        private void OnStrips(IBitmapData[] strips)
        {
            if (StripsReady == null)
            {
                strips.DisposeAll();
                return;
            }
            StripsReady.Invoke(this, new CameraArrayStrips(_board, strips));
        }
    }

    [ServiceProvider("相机阵列服务")]
    [ProviderVersion("1.0.0.0")]
    internal class CameraArrayProvider : ServiceProvider
    {
        public override IActionResult<IServiceComponent> CreateInstance(ContainerItem containerItem) =>
            new ActionResult<IServiceComponent>(new CameraArrayService(containerItem));
    }
}
