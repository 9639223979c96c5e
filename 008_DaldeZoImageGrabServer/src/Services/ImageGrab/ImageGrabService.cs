/*
 * Turns the camera array's boards into saved board folders and serves those folders back as
 * blocks. DoWork subscribes to the array's three events. ContextCreated builds a GrabContext keyed
 * by the array context, StripsReady feeds each row of strips to it, and ContextFinished removes it
 * and saves it on a background task tracked by board id. LoadBoard waits for any such save, then
 * queues the board's blocks; PopGrid and GetStatus serve from that queue, and the thumbnail calls
 * look up files in the board folder.
 */
using DaldeZo.Common;
using DaldeZo.Common.Dto;
using DaldeZo.ImageGrabServer.Services.CameraArray;
using DaldeZo.Network.MessageBus.Messages;
using SysaLix.Briterio;
using SysaLix.Briterio.Utility;
using SysaLix.Common;
using SysaLix.Imaging;
using SysaLix.Service;
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DaldeZo.ImageGrabServer.Services.ImageGrab
{
    /// <summary>
    /// 图像采集服务：相机阵列的每块板建一个 GrabContext，条带切块保存到板的文件夹
    /// （数据存储目录\板号）；分块分发：载入已保存的板，按外框给出其分块
    /// </summary>
    internal sealed class ImageGrabService : ServiceComponentBase, IConfigurable, IImageGrabService, IBlockDistributor
    {
        private ServiceContext _context;
        private ICameraArrayService _cameraArray;
        /// <summary>
        /// Keyed by the array's own context object, so strips reach their grab without an id
        /// lookup. An entry lives from ContextCreated until ContextFinished.
        /// </summary>
        private readonly ConcurrentDictionary<ICameraArrayContext, GrabContext> _grabs = new ConcurrentDictionary<ICameraArrayContext, GrabContext>();
        /// <summary>
        /// Save tasks by board id. DoWork waits on all of them at shutdown, and LoadBoard waits on
        /// the one for its board before reading the folder.
        /// </summary>
        private readonly ConcurrentDictionary<string, Task> _finishing = new ConcurrentDictionary<string, Task>();
        /// <summary>
        /// Boards loaded for distribution, by board id; loading the same id again replaces its
        /// queue.
        /// </summary>
        private readonly ConcurrentDictionary<string, LoadedBoard> _loads = new ConcurrentDictionary<string, LoadedBoard>();

        public ContainerItem ContainerItem { get; }
        public ImageGrabConfig Config { get; } = new ImageGrabConfig();
        // 相对的数据存储目录取自程序目录，交给其他程序的路径都是完整路径
        private string DataSavePath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Config.DataSavePath);

        public event EventHandler<IBoardSideGrabContext> GrabContextCreated;
        public event EventHandler<GrabEventData> GrabEvent;

        public ImageGrabService(ContainerItem containerItem)
        {
            ContainerItem = containerItem;
            // Role "0" is resolved in DoWork as the camera array service.
            DependencyInterface = new[]
            {
                new RoleDependent("0", "CameraArrayService", "CameraArrayService", typeof(ICameraArrayService)),
            };
            RoleInterfaces = new[] { typeof(IImageGrabService), typeof(IBlockDistributor) };
        }

        public override IActionResult DoWork(ServiceContext context, CancellationToken cancellationToken)
        {
            _context = context;
            var array = context.GetRole<ICameraArrayService>("0");
            if (!array.Success) return array;
            _cameraArray = array.Data;
            // Handlers are attached before any grab is started, so the first board's
            // ContextCreated is not missed.
            _cameraArray.ContextCreated += OnContextCreated;
            _cameraArray.StripsReady += OnStripsReady;
            _cameraArray.ContextFinished += OnContextFinished;
            context.ReportStatus(ServiceState.Running);
            if (Config.AutoStartGrab) StartGrab();
            // The service thread only idles here; all grab work happens in the event handlers.
            while (!cancellationToken.IsCancellationRequested)
            {
                Thread.Sleep(1000);
            }
            // The array is stopped before its handlers are detached. The pending saves are then
            // awaited, so DoWork returns only after every save started so far has ended.
            _cameraArray.Stop();
            _cameraArray.ContextCreated -= OnContextCreated;
            _cameraArray.StripsReady -= OnStripsReady;
            _cameraArray.ContextFinished -= OnContextFinished;
            Task.WaitAll(_finishing.Values.ToArray());
            return ActionResult.OK;
        }

        public override IRoleInterface GetInterface(Type interfaceType) => this;

        public IConfigData GetConfigData() => Config;

        public IActionResult ApplyConfigData() => ActionResult.OK;

        public IActionResult StartGrab()
        {
            // Needs DoWork to have resolved the array and the service to be running; -3 is the
            // not-ready answer.
            if (_cameraArray == null || ContainerItem.Status != ServiceState.Running)
                return new ActionResult(-3, $"服务[{ContainerItem.Name}]未就绪");
            // The overlap passed to the array is the fourth '_'-separated token of the grid scheme
            // name. Cols_5_Overlap_100__Width_3064 splits into Cols, 5, Overlap, 100, Width, 3064,
            // because empty entries are dropped, so the overlap is 100.
            return _cameraArray.Start(Config.StrideHeight, int.Parse(Scheme[3]));
        }

        public IActionResult StopGrab()
        {
            if (_cameraArray == null) return new ActionResult(-3, $"服务[{ContainerItem.Name}]未就绪");
            return _cameraArray.Stop();
        }

        #region 采集

        // GridScheme 名称如 Cols_5_Overlap_100__Width_3064：列数与重叠
        private string[] Scheme => Config.GridSchema.ToString().Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries);

        private void OnContextCreated(object sender, ICameraArrayContext e)
        {
            var array = _cameraArray.Config;
            var scheme = Scheme;
            // With the scheme Cols_5_Overlap_100__Width_3064, GridHerPerCam is 5 and GridOverlap
            // is 100. The per-camera lists come from comma-separated numbers in the array config.
            var settings = new GrabContextSettings
            {
                CameraNum = _cameraArray.Cameras.Count,
                CameraImageWidth = array.ImageWidth,
                StrideHeight = Config.StrideHeight,
                CameraLifts = ParseInts(array.LiftPixels),
                CameraOverlaps = ParseInts(array.Overlaps),
                CameraOffsetY = ParseInts(array.OffsetY),
                ThumbnailScale = Config.ThumbnailScale,
                GridHerPerCam = int.Parse(scheme[1]),
                GridOverlap = int.Parse(scheme[3]),
                PixelFormat = KnownFormat.BGR_8U,
                UseBic = Config.UseBic,
                ScaleRatioY = array.ScaleRatioY,
                MaxHeight = array.MaxHeight,
                EncodingThreads = Config.EncodingThreads,
            };
            // The id is the numeric board side, an underscore and the start time to the
            // millisecond. The time uses underscores instead of colons because the id is also the
            // folder name, and Windows paths do not allow colons.
            string id = $"{(int)Config.BoardSide}_{e.StartTime:yyyy-MM-dd HH_mm_ss.fff}";
            var grab = new GrabContext(e.FrameIndex, id, Path.Combine(DataSavePath, id), settings);
            grab.StartTime = e.StartTime;
            // StartAdd runs before the grab is put in _grabs, so no strip can reach AddImages
            // first.
            grab.StartAdd();
            _grabs[e] = grab;
            _context.OutputMessage($"开始采集->{id}");
            GrabContextCreated?.Invoke(this, grab);
            OnGrabEvent(grab);
        }

        private void OnStripsReady(object sender, CameraArrayStrips e)
        {
            // Strips that match no grab are disposed here, because the receiver owns them. This
            // covers a board whose grab was already removed by ContextFinished.
            if (_grabs.TryGetValue(e.Context, out var grab)) grab.AddImages(e.Images);
            else e.Images.DisposeAll();
        }

        private void OnContextFinished(object sender, ICameraArrayContext e)
        {
            // TryRemove lets this run at most once per board, and after it later strips of the
            // board no longer find the grab.
            if (!_grabs.TryRemove(e, out var grab)) return;
            // The array's end time is used only when the board ended by trigger; otherwise the
            // time of this call is used.
            grab.EndTime = e.IsTriggerEnd ? e.EndTime : DateTime.Now;
            // 保存在后台进行，下一块板的采集不必等待
            _finishing[grab.Id] = Task.Run(() =>
            {
                // Finish receives the board's final line count and cancel flag. Its callback logs
                // the result and raises GrabEvent with the grab's new status.
                var result = grab.Finish(g =>
                {
                    _context.OutputMessage($"采集完成->{g.Id} | {e.Lines} 行");
                    OnGrabEvent(g);
                }, e.Lines, e.IsCanceled);
                if (!result.Success) _context.OutputMessage($"保存失败->{grab.Id}:{result.Message}", MessageLevel.Error);
                // The array context is disposed after Finish returns, also when Finish reports a
                // failure.
                e.Dispose();
                // Once the entry is removed, LoadBoard no longer waits for this board.
                _finishing.TryRemove(grab.Id, out _);
            });
        }

        /// <summary>
        /// Publishes a snapshot of the grab's id, side, status and times. It is called once when a
        /// board starts and once from the finish callback.
        /// </summary>
        private void OnGrabEvent(GrabContext grab)
        {
            GrabEvent?.Invoke(this, new GrabEventData
            {
                Id = grab.Id,
                BoardSide = (int)Config.BoardSide,
                GrabStatus = (int)grab.GrabStatus,
                StartTime = grab.StartTime,
                EndTime = grab.EndTime,
                FinishedTime = grab.FinishedTime,
            });
        }

        /// <summary>
        /// Trims each entry and skips empty ones, so "0, 12,,24" gives [0, 12, 24]. A null text
        /// gives an empty array, and a token that is not a number throws FormatException.
        /// </summary>
        private static int[] ParseInts(string text) =>
            (text ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(d => int.Parse(d.Trim())).ToArray();

        #endregion

        #region IBlockDistributor

        /// <summary>
        /// A board's blocks waiting to be handed out, with the count they started with.
        /// </summary>
        private sealed class LoadedBoard
        {
            public ConcurrentQueue<ImageServerBlock> Blocks;
            public int Total;
        }

        /// <summary>
        /// Waits for any save of the board still running, then reads the folder through
        /// LocalLoadContext. The blocks for the outer box and angle are queued, each marked
        /// HasContent.
        /// </summary>
        public ActionResult LoadBoard(string boardId, Rectangle outbox, float angle, out int totalBlocks)
        {
            totalBlocks = 0;
            // 仍在保存的板等保存完成
            if (_finishing.TryGetValue(boardId, out var finishing)) finishing.Wait();
            var context = new LocalLoadContext(Path.Combine(DataSavePath, boardId));
            if (!context.Init()) return new ActionResult(-1, context.LastError);
            // Select is lazy; the blocks are enumerated once, when the queue is built from them.
            var blocks = context.GetBlocks(outbox, angle).Select(d =>
            {
                d.HasContent = true;
                return d;
            });
            var board = new LoadedBoard { Blocks = new ConcurrentQueue<ImageServerBlock>(blocks) };
            board.Total = board.Blocks.Count;
            // Replaces any earlier load of the same board, and its undelivered blocks are dropped.
            _loads[boardId] = board;
            totalBlocks = board.Total;
            return ActionResult.OK;
        }

        public ActionResult CancelLoadBoard(string boardId)
        {
            return _loads.TryRemove(boardId, out _) ? ActionResult.OK : new ActionResult(-1, "板卡未载入");
        }

        /// <summary>
        /// On an empty queue, grid stays default and the call still succeeds. isFinished becomes
        /// true with the last block: with 3 blocks the pops return false, false, true. The board
        /// stays loaded until CancelLoadBoard.
        /// </summary>
        public ActionResult PopGrid(string boardId, out ImageServerBlock grid, out bool isFinished)
        {
            grid = default;
            isFinished = false;
            if (!_loads.TryGetValue(boardId, out var board)) return new ActionResult(-1, "板卡未载入");
            board.Blocks.TryDequeue(out grid);
            isFinished = board.Blocks.IsEmpty;
            return ActionResult.OK;
        }

        /// <summary>
        /// queueLen counts the blocks still waiting, so Total minus queueLen blocks have been
        /// handed out.
        /// </summary>
        public ActionResult GetStatus(string boardId, out int totalBlocks, out int queueLen)
        {
            totalBlocks = 0;
            queueLen = 0;
            if (!_loads.TryGetValue(boardId, out var board)) return new ActionResult(-1, "板卡未载入");
            totalBlocks = board.Total;
            queueLen = board.Blocks.Count;
            return ActionResult.OK;
        }

        public ActionResult GetThumbnail(string boardId, out byte[] jpegData)
        {
            jpegData = null;
            // The .bic file is chosen over the .jpg when both exist.
            var file = new[] { "thumbnail.bic", "thumbnail.jpg" }.Select(d => Path.Combine(DataSavePath, boardId, d)).FirstOrDefault(File.Exists);
            if (file == null) return new ActionResult(-1, "缩略图不存在");
            // A .bic file is read through CryptoStreamHelper with CryptoTransform.Instance, a .jpg
            // file directly; in both cases the whole stream goes into jpegData.
            using var stream = file.EndsWith(".bic") ? CryptoStreamHelper.OpenFile(file, CryptoTransform.Instance) : File.OpenRead(file);
            jpegData = StreamHelper.ReadToEnd(stream);
            return ActionResult.OK;
        }

        /// <summary>
        /// 缩略图的共享路径（设置了共享路径时），否则为本机路径
        /// </summary>
        public ActionResult GetThumbnailUncPath(string boardId, out string thumbnailFilePath)
        {
            thumbnailFilePath = null;
            var name = new[] { "thumbnail.bic", "thumbnail.jpg" }.FirstOrDefault(d => File.Exists(Path.Combine(DataSavePath, boardId, d)));
            if (name == null) return new ActionResult(-1, "缩略图不存在");
            // Only the base folder changes: with SharePath set, the result is
            // SharePath\boardId\name, although the file was looked up under the local folder.
            thumbnailFilePath = Path.Combine(string.IsNullOrEmpty(Config.SharePath) ? DataSavePath : Config.SharePath, boardId, name);
            return ActionResult.OK;
        }

        #endregion
    }

    /// <summary>
    /// Lets the service host create an ImageGrabService for a container item.
    /// </summary>
    [ServiceProvider("图像采集服务")]
    [ProviderVersion("1.0.0.0")]
    internal class ImageGrabProvider : ServiceProvider
    {
        public override IActionResult<IServiceComponent> CreateInstance(ContainerItem containerItem) =>
            new ActionResult<IServiceComponent>(new ImageGrabService(containerItem));
    }
}
