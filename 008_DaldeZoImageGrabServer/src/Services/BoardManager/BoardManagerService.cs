using SysaLix.Common;
using SysaLix.Service;
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.IO;
using System.Threading;

namespace DaldeZo.ImageGrabServer.Services.BoardManager
{
    /// <summary>
    /// 板卡管理服务：管理图像目录中的板，采集服务（可选依赖）新建的板随即加入
    /// </summary>
    internal sealed class BoardManagerService : ServiceComponentBase, IConfigurable, IBoardManagerService
    {
        private IImageGrabService _imageGrabService;

        public ContainerItem ContainerItem { get; }
        public BoardManagerConfig Config { get; } = new BoardManagerConfig();
        public BoardContextManager ContextManager { get; }

        public BoardManagerService(ContainerItem containerItem)
        {
            ContainerItem = containerItem;
            DependencyInterface = new[]
            {
                new RoleDependent("0", "ImageGrabService", "ImageGrabService", typeof(IImageGrabService)),
            };
            RoleInterfaces = new[] { typeof(IBoardManagerService) };
            ContextManager = new BoardContextManager(() => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Config.DataSavePath));
        }

        public override IActionResult DoWork(ServiceContext context, CancellationToken cancellationToken)
        {
            var grab = context.GetRole<IImageGrabService>("0");
            _imageGrabService = grab.Data;
            if (_imageGrabService != null) _imageGrabService.GrabContextCreated += OnGrabContextCreated;
            context.ReportStatus(ServiceState.Running);
            while (!cancellationToken.IsCancellationRequested)
            {
                Thread.Sleep(1000);
            }
            if (_imageGrabService != null) _imageGrabService.GrabContextCreated -= OnGrabContextCreated;
            return ActionResult.OK;
        }

        private void OnGrabContextCreated(object sender, IBoardSideGrabContext e) => ContextManager.Add(e);

        public override IRoleInterface GetInterface(Type interfaceType) => this;

        public IConfigData GetConfigData() => Config;

        public IActionResult ApplyConfigData() => ActionResult.OK;
    }

    internal class BoardManagerConfig : ConfigDataBase
    {
        [DisplayName("数据存储目录")]
        [Editor(typeof(System.Windows.Forms.Design.FolderNameEditor), typeof(UITypeEditor))]
        public string DataSavePath { get; set; } = @"E:\PCB_CameraPool";
    }

    [ServiceProvider("板卡管理服务")]
    [ProviderVersion("1.0.0.0")]
    internal class BoardManagerProvider : ServiceProvider
    {
        public override IActionResult<IServiceComponent> CreateInstance(ContainerItem containerItem) =>
            new ActionResult<IServiceComponent>(new BoardManagerService(containerItem));
    }
}
