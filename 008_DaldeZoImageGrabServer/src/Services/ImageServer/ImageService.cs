/*
 * Serves image grabbing and board image data to remote clients by hosting itself as an
 * IImageServer endpoint and forwarding each call to other services. DoWork runs first: it stores
 * the service context, the board context manager (role "3") and the grab service (role "0"), then
 * keeps the host open until cancellation. StartGrab and StopGrab go to the grab service, and
 * QueryBoardId goes to the board context manager, so these calls depend on DoWork having stored
 * those fields. Thumbnail, board loading, grid and status calls look up the block distributor
 * (role "2") on every call. Grab events from the grab service are raised again as this object's
 * GrabEvent.
 */
using System;
using System.Drawing;
using System.ServiceModel;
using System.Threading;
using DaldeZo.Common.Dto;
using DaldeZo.Core.ImageGrab;
using DaldeZo.ImageGrabServer.Services.BoardManager;
using DaldeZo.Network.MessageBus.Messages;
using DaldeZo.Network.WCF;
using SysaLix.Common;
using SysaLix.Service;

namespace DaldeZo.ImageGrabServer.Services.ImageServer
{
    /// <summary>
    /// Single instance mode makes this one object serve every client call, and exception details
    /// are returned to clients inside faults.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, IncludeExceptionDetailInFaults = true)]
    internal sealed class ImageService : ServiceComponentBase, IConfigurable, IControlPanel, IImageService, IImageServer, IRoleInterface
    {
        private ServiceContext _context;
        private IImageGrabService _imageGrabService;
        /// <summary>
        /// Stays null until the host has started, so GetUri reports null while the service is not
        /// serving.
        /// </summary>
        private string _serviceUri;
        private BoardContextManager _boardContextManager;

        public ContainerItem ContainerItem { get; }

        /// <summary>
        /// 配置数据
        /// </summary>
        public ImageServerConfig Config { get; } = new ImageServerConfig();

        public ImageService(ContainerItem containerItem)
        {
            ContainerItem = containerItem;
            // The keys "0", "2" and "3" are the ones passed to GetRole below; a changed key must
            // be changed in both places.
            DependencyInterface = new[]
            {
                new RoleDependent("0", "ImageGrabService", "ImageGrabService", typeof(IImageGrabService)),
                new RoleDependent("2", nameof(IBlockDistributor), nameof(IBlockDistributor), typeof(IBlockDistributor)),
                new RoleDependent("3", nameof(IBoardManagerService), nameof(IBoardManagerService), typeof(IBoardManagerService))
            };
            RoleInterfaces = new[] { typeof(IImageService) };
        }

        public override IActionResult DoWork(ServiceContext context, CancellationToken cancellationToken)
        {
            _context = context;
            // Cleared on every run, so a start that fails leaves GetUri returning null.
            _serviceUri = null;

            // Both role lookups return before the event subscription, so a failed lookup leaves no
            // handler attached.
            var blockManager = _context.GetRole<IBoardManagerService>("3");
            if (!blockManager.Success) return blockManager;
            _boardContextManager = blockManager.Data.ContextManager;

            var imageGrabServiceResult = _context.GetRole<IImageGrabService>("0");
            if (!imageGrabServiceResult.Success)
                return imageGrabServiceResult;

            _imageGrabService = imageGrabServiceResult.Data;
            // The handler is removed again both when the host fails to start and after the host
            // stops.
            _imageGrabService.GrabEvent += OnGrabEvent;

            // The host is given this instance as its service object, and the using block disposes
            // it even if the loop throws.
            using (var host = new ServiceHost<IImageServer>(this, Config.Uri))
            {
                // Config values are milliseconds; the default of 10000 gives a 10 second timeout.
                host.ConnectTimeout = TimeSpan.FromMilliseconds(Config.ConnectTimeout);
                host.CommunicationTimeout = TimeSpan.FromMilliseconds(Config.CommunicationTimeout);
                var result = host.Start();
                if (!result.Success)
                {
                    _imageGrabService.GrabEvent -= OnGrabEvent;
                    context.OutputMessage($"服务启动失败: {result.Message}", MessageLevel.Error);
                    return result;
                }
                // The URI is recorded only after a successful start.
                _serviceUri = Config.Uri;
                ContainerItem.ServiceContext.ReportStatus(ServiceState.Working);

                // 不间断轮询服务是否应该退出
                while (!cancellationToken.IsCancellationRequested)
                {
                    // Cancellation is checked once a second, so shutdown can lag by up to about
                    // one second.
                    Thread.Sleep(1000);
                }
                host.Stop();
            }

            // Runs after the using block has disposed the host.
            _imageGrabService.GrabEvent -= OnGrabEvent;
            return ActionResult.OK;
        }

        /// <summary>
        /// Returns this object whatever interface type is asked for.
        /// </summary>
        public override IRoleInterface GetInterface(Type interfaceType)
        {
            return this;
        }

        #region IConfigurable members

        /// <summary>
        /// 获取配置数据
        /// </summary>
        /// <returns></returns>
        public IConfigData GetConfigData()
        {
            return Config;
        }

        /// <summary>
        /// 应用配置数据
        /// </summary>
        /// <returns></returns>
        public IActionResult ApplyConfigData()
        {
            // Does nothing; Config values take effect when DoWork next reads them at start.
            return ActionResult.OK;
        }

        #endregion

        #region IControlPanel

        public IActionResult ShowControlPanel(ServiceContext context)
        {
            return ActionResult.OK;
        }

        #endregion

        #region IImageServer

        /// <inheritdoc />
        public ActionResult StartGrab()
        {
            _imageGrabService.StartGrab();
            return ActionResult.OK;
        }

        /// <inheritdoc />
        public ActionResult StopGrab()
        {
            _imageGrabService.StopGrab();
            return ActionResult.OK;
        }

        /// <inheritdoc />
        public ActionResult GetThumbnail(string boardId, out byte[] jpegData)
        {
            // The distributor is looked up on each call instead of being cached, and a lookup
            // failure is passed back with its code and message.
            var getResult = _context.GetRole<IBlockDistributor>("2");
            if (!getResult.Success)
            {
                jpegData = null;
                return new ActionResult(getResult.Code, getResult.Message);
            }
            var service = getResult.Data;
            return service.GetThumbnail(boardId, out jpegData);
        }

        /// <inheritdoc />
        public ActionResult GetThumbnailUncPath(string boardId, out string thumbnailFilePath)
        {
            // Out values are set before the lookup so that the failure path returns defined
            // values.
            thumbnailFilePath = null;
            var getResult = _context.GetRole<IBlockDistributor>("2");
            if (!getResult.Success)
            {
                return new ActionResult(getResult.Code, getResult.Message);
            }
            var service = getResult.Data;
            return service.GetThumbnailUncPath(boardId, out thumbnailFilePath);
        }

        /// <inheritdoc />
        public ActionResult QueryBoardId(DateTime triggerStartTime, DateTime triggerEndTime, out string boardId) => _boardContextManager.QueryBoardId(triggerStartTime, triggerEndTime, out boardId);

        /// <inheritdoc />
        public ActionResult LoadBoard(string boardId, Rectangle outbox, float angle, out int totalBlocks)
        {
            // Zero blocks is what callers get back when the distributor cannot be resolved.
            totalBlocks = 0;
            var getResult = _context.GetRole<IBlockDistributor>("2");
            if (!getResult.Success)
            {
                return new ActionResult(getResult.Code, getResult.Message);
            }
            var service = getResult.Data;
            return service.LoadBoard(boardId, outbox, angle, out totalBlocks);
        }

        /// <inheritdoc />
        public ActionResult CancelLoadBoard(string boardId)
        {
            var getResult = _context.GetRole<IBlockDistributor>("2");
            if (!getResult.Success)
            {
                return new ActionResult(getResult.Code, getResult.Message);
            }
            var service = getResult.Data;
            return service.CancelLoadBoard(boardId);
        }

        /// <inheritdoc />
        public ActionResult PopGrid(string boardId, out ImageServerBlock grid, out bool isFinished)
        {
            // On a lookup failure the caller receives a default block and isFinished false.
            grid = default(ImageServerBlock);
            isFinished = false;
            var getResult = _context.GetRole<IBlockDistributor>("2");
            if (!getResult.Success)
            {
                return new ActionResult(getResult.Code, getResult.Message);
            }
            var service = getResult.Data;
            return service.PopGrid(boardId, out grid, out isFinished);
        }

        /// <summary>
        /// Both counts are zero when the distributor lookup fails; otherwise they come from the
        /// distributor.
        /// </summary>
        public ActionResult GetStatus(string boardId, out int totalBlocks, out int queueLen)
        {
            totalBlocks = 0;
            queueLen = 0;
            var getResult = _context.GetRole<IBlockDistributor>("2");
            if (!getResult.Success)
            {
                return new ActionResult(getResult.Code, getResult.Message);
            }
            var service = getResult.Data;
            return service.GetStatus(boardId, out totalBlocks, out queueLen);
        }

        public string GetUri() => _serviceUri;

        /// <summary>
        /// Has no body, so a call has no effect here.
        /// </summary>
        public void Keep()
        {
        }

        public event EventHandler<GrabEventData> GrabEvent;

        /// <summary>
        /// Re-raises the grab service's event with this object as the sender; with no subscribers
        /// the null-conditional call does nothing.
        /// </summary>
        private void OnGrabEvent(object sender, GrabEventData e)
        {
            GrabEvent?.Invoke(this, e);
        }

        #endregion
    }
}
