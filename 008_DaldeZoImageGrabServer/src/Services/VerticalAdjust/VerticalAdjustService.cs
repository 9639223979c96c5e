/*
 * Collects the line-scan cameras registered in the service container and lets a control panel
 * start them, fetch one frame from each on demand, and stop them. DoWork takes the first
 * CameraArrayCount ILinearCamera services, fails if there are fewer, sorts them by Index and
 * reports Ready. StartGrab wraps each camera in a CameraViewer and starts them all in parallel.
 * Fetch asks each viewer in turn for its next complete frame, and StopGrab disposes the viewers.
 * Each viewer runs a loop that drains camera frames and copies one into the caller's buffer only
 * when a fetch is waiting for it.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Design;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;

using SysaLix.EasyCanvas.WindowsForms;

using SysaLix.Service;
using SysaLix.Common;
using SysaLix.Imaging;
using SysaLix.Imaging.EasyCanvas;
using SysaLix.Imaging.Wic;

using SysaLix.Briterio.Threading;
using SysaLix.Briterio.Utility;

using DaldeZo.Common;

namespace DaldeZo.ImageGrabServer.Services.VerticalAdjust
{
    internal sealed class VerticalAdjustService : ServiceComponentBase, IConfigurable , IControlPanel, IRoleInterface
    {
        private ServiceContext _context;
        public ContainerItem ContainerItem { get; }
        /// <summary>
        /// Starts as an empty array so Cameras is not null before DoWork runs.
        /// </summary>
        private ILinearCamera[] _cameras = Array.Empty<ILinearCamera>();
        public IReadOnlyList<ILinearCamera> Cameras => _cameras;
        public VerticalAdjustConfig Config { get; } = new VerticalAdjustConfig();
        /// <summary>
        /// Indexed the same way as the sorted _cameras. It is null before the first StartGrab and
        /// again after StopGrab, so Fetch needs StartGrab to have run.
        /// </summary>
        private CameraViewer[] _cameraContexts;

        public VerticalAdjustService(ContainerItem containerItem)
        {
            ContainerItem = containerItem;
            DependencyInterface = Array.Empty<RoleDependent>();
            RoleInterfaces = Array.Empty<Type>();
        }

        public override IActionResult DoWork(ServiceContext context, CancellationToken cancellationToken)
        {
            _context = context;
            _cameras = new ILinearCamera[Config.CameraArrayCount];
            var cs = ((IServiceQuery)context.ServiceContainer).QueryService(typeof(ILinearCamera));
            int i = 0;
            foreach (var item in cs)
            {
                // Cameras beyond CameraArrayCount are ignored.
                if (i > _cameras.Length - 1) break;
                ILinearCamera camera = (ILinearCamera)item.ServiceInstance;
                _cameras[i++] = camera;
            }
            // With 3 cameras expected and 2 found, the message shows 2/3 and the service fails
            // with code -1.
            if (_cameras.Any(d => d == null))
            {
                context.OutputMessage($"相机配置不正确->{_cameras.Count(d => d != null)}/{_cameras.Length}");
                return new ActionResult(-1, "相机配置不正确");
            }
            // Cameras are sorted after they are chosen, so Fetch fills images[i] in Index order
            // rather than container order.
            _cameras = _cameras.OrderBy(d => d.Index).ToArray();
            context.ReportStatus(ServiceState.Ready);
            while (!cancellationToken.IsCancellationRequested)
            {
                Thread.Sleep(1000);
            }
            return ActionResult.OK;
        }

        public override IRoleInterface GetInterface(Type interfaceType)
        {
            return this;
        }

        public IConfigData GetConfigData()
        {
            return Config;
        }

        public IActionResult ApplyConfigData()
        {
            return ActionResult.OK;
        }

        public IActionResult ShowControlPanel(ServiceContext context)
        {
            FormVerticalAdjust form = new FormVerticalAdjust(this);
            form.ShowDialog();
            return ActionResult.OK;
        }

        public IActionResult StartGrab()
        {
            // _context and _cameras are only set by DoWork, so the service must have reached Ready
            // first.
            if (ContainerItem.Status != ServiceState.Ready) return new ActionResult(-3, $"服务[{ContainerItem.Name}]未就绪");
            _context.OutputMessage("启动相机");
            var cameras = _cameras;
            _cameraContexts = new CameraViewer[cameras.Length];
            Task<ActionResultValue>[] ts = TaskHelper.RunTasks<ILinearCamera, ActionResultValue>(cameras, (camera, index) =>
            {
                // Each camera starts on its own task. The master waits 500 ms first, so the other
                // cameras begin before it.
                if (camera.IsMaster) Thread.Sleep(500);
                _cameraContexts[index] = new CameraViewer(camera, Config.ImageWidth, Config.ImageHeight, PixelFormatInfo.BGR_8U, Config.IntegrationTriggerFrequency);
                return _cameraContexts[index].Start();
            });
            // A failed wait is returned as it is. Otherwise the first camera, in array order,
            // whose Start reported failure decides the result.
            ActionResultValue ar = TaskHelper.SafeWaitAll(ts);
            if (!ar.Success)
            {
                _context.OutputMessage($"相机打开失败(EX)->{ar.Message}", MessageLevel.Error);
                return ar;
            }
            var task = Array.Find(ts, d => !d.Result.Success);
            if (task != null)
            {
                _context.OutputMessage($"相机打开失败->{task.Result.Message}", MessageLevel.Error);
                return task.Result;
            }
            return ActionResult.OK;
        }

        public IActionResult StopGrab()
        {
            // Null until the first StartGrab, and again after a stop, so a second stop does nothing.
            _cameraContexts?.DisposeAll();
            _cameraContexts = null;
            return ActionResult.OK;
        }

        public bool Fetch(ref IBitmapData[] images)
        {
            // A null array, or one of the wrong length, is replaced by a new array of
            // CameraArrayCount slots. A wrong-length array has its images disposed first. A viewer
            // may also swap out a slot that is null, disposed or too small.
            if (images == null) images = new IBitmapData[Config.CameraArrayCount];
            if (images.Length != Config.CameraArrayCount)
            {
                images.DisposeAll();
                images = new IBitmapData[Config.CameraArrayCount];
            }
            for (int i = 0; i < _cameraContexts.Length; i++)
            {
                var context = _cameraContexts[i];
                // Stops at the first camera that does not deliver within 1000 ms, leaving the
                // later slots unchanged.
                if (!context.TriggerFetch(ref images[i], 1000)) return false;
            }
            return true;
        }
    }

    internal class CameraViewer : IDisposable
    {
        /// <summary>
        /// _triggerEvent carries a fetch request to the frame loop, and _triggerFinished signals
        /// back that the copy is done.
        /// </summary>
        private readonly AutoResetEvent _triggerEvent = new AutoResetEvent(false);
        private readonly AutoResetEvent _triggerFinished = new AutoResetEvent(false);
        private readonly ILinearCamera _camera;
        private readonly int _width;
        private readonly int _height;
        private readonly PixelFormatInfo _formatInfo;
        private readonly int _triggerFrequency;
        private IBitmapData _target;
        private CancellationTokenSource _cts;
        /// <summary>
        /// Makes a second TriggerFetch return false while one is already waiting.
        /// </summary>
        private bool _isFetching = false;
        private Task _task = Task.CompletedTask;
        public CameraViewer(ILinearCamera camera, int width, int height, PixelFormatInfo formatInfo, int triggerFrequency)
        {
            _camera = camera;
            _width = width;
            _height = height;
            _formatInfo = formatInfo;
            _triggerFrequency = triggerFrequency;
        }

        public bool TriggerFetch(ref IBitmapData bitmapData, int timeout)
        {
            if (_isFetching) return false;
            _isFetching = true;
            try
            {
                if (bitmapData == null)
                {
                    bitmapData = new BitmapData(_width, _height, _formatInfo, true);
                }
                // A buffer is reused if it is live and at least the configured size, so a larger
                // one is kept as it is.
                if (
                    bitmapData.IsDisposed
                    || bitmapData.Width < _width
                    || bitmapData.Height < _height
                )
                {
                    bitmapData?.Dispose();
                    bitmapData = new BitmapData(_width, _height, _formatInfo, true);
                }
                // The target must be set before the event fires, because the frame loop copies
                // into _target as soon as it sees the signal.
                _target = bitmapData;
                _triggerEvent.Set();
                return _triggerFinished.WaitOne(timeout);
            }
            finally
            {
                // Both events are reset so that a request which timed out cannot leave a signal
                // that the next call would take as its own.
                _triggerEvent.Reset();
                _triggerFinished.Reset();
                _isFetching = false;
            }
        }

        public ActionResultValue Start()
        {
            // Start does nothing while the previous loop task is still running.
            if (!_task.IsCompleted) return ActionResultValue.OK;
            _cts = new CancellationTokenSource();
            _task = Task.Run(() =>
            {
                while (!_cts.IsCancellationRequested)
                {
                    // FetchFrame waits up to 500 ms. If no frame arrives, the loop checks for
                    // cancellation again.
                    if (!_camera.FetchFrame(out ILinerCameraFrame frame, 500)) continue;
                    using (frame)
                    {
                        if (frame.WaitEnd(1000))
                        {
                            // Taking the trigger with a zero timeout never blocks, so frames that
                            // arrive with no fetch waiting are simply disposed.
                            if (_triggerEvent.WaitOne(0))
                            {
                                frame.Image.CopyPixelsTo(_target);
                                _triggerFinished.Set();
                            }
                        }
                    }
                }
            });
            // The loop is started before the camera, so frames are already being drained. The
            // camera free-runs with 20 buffers and an internal line trigger at the configured
            // frequency.
            Configuration configuration = new Configuration()
            {
                Width = _width,
                Height = _height,
                BufferCount = 20,
                ActiveFrameMode = false,
                WorkMode = WorkMode.FreeRun,
                LineTriggerSource = LineTriggerSource.Internal,
                IntegrationTriggerFrequency = _triggerFrequency
            };
            return _camera.Start(configuration);
        }

        public void Dispose()
        {
            // The camera is stopped before the loop is cancelled, and the loop exits at its next
            // check.
            _camera.Stop();
            _cts?.Cancel();
            _cts?.Dispose();
        }
    }
}
