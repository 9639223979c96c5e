/*
 * Runs this grab server as a node of a central server and forwards the image service's grab events
 * to it. DoWork first resolves the image service, which it requires, and the performance monitor,
 * which may be missing. It then subscribes to GrabEvent, copies Config into the client and reports
 * Ready. After that it loops until cancelled. While connected, it sends a performance notice about
 * once a second; while disconnected, it warns once and calls Connect. On cancellation it
 * unsubscribes and disconnects. Client status changes are raised again as StatusChanged and
 * logged.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Drawing.Design;
using System.Threading;

using SysaLix.Common;
using SysaLix.Briterio.Network;
using SysaLix.Briterio.Utility;
using SysaLix.Briterio.Threading;
using SysaLix.Service;
using SysaLix.Imaging;

using DaldeZo.Common;
using DaldeZo.Common.Dto;
using DaldeZo.Network;
using DaldeZo.Network.MessageBus;
using DaldeZo.Network.MessageBus.Messages;
using DaldeZo.Network.MessageBus.ClientSide;
using DaldeZo.Core.Services;

namespace DaldeZo.ImageGrabServer.Services.NetworkNode
{
    internal sealed class ImageGrabNode : ServiceComponentBase, IConfigurable, IImageGrabNode
    {
        private ConcurrentQueue<IMessage> _outMessage = new ConcurrentQueue<IMessage>();

        private readonly ServerProxyClient _client;
        private ServiceContext _context;
        private IImageService _imageServer;
        public NodeConfig Config { get; } = new NodeConfig();
        public bool IsInit { get; private set; }
        public bool Connected => _client.IsConnected;
        public string HostName => _client.Address;
        public string NodeName => Config.ClientName;
        public ContainerItem ContainerItem { get; }

        /// <summary>
        /// The client events are wired here, once per instance, so a DoWork that runs again does
        /// not add them a second time.
        /// </summary>
        public ImageGrabNode(ContainerItem containerItem)
        {
            _client = new ServerProxyClient(DefaultSerializer.Instance);
            _client.StatusChanged += OnStatusChanged;
            _client.Message += OnServerMessage;
            ContainerItem = containerItem;
            // The ids "0" and "1" are the keys DoWork passes to GetRole. A failed lookup of the
            // first ends DoWork, while the second may come back empty.
            DependencyInterface = new[] {
                new RoleDependent("0","IImageService",nameof(IImageService),typeof(IImageService)),
                new RoleDependent("1","PerformanceMonitor","PerformanceMonitor",typeof(IPerformanceMonitorService)),
            };
            RoleInterfaces = new Type[] { typeof(IImageGrabNode) };
        }

        private void OnBroadcastMessage(object sender, BroadcastMessage e)
        {
            OnLogMessage(e.Message);
        }

        private void OnServerMessage(object sender, IMessage e)
        {
        }

        private void OnLogMessage(string message, MessageLevel level = MessageLevel.Normal)
        {
            // _context is assigned in DoWork, so messages raised before then are dropped.
            _context?.OutputMessage(message, level);
        }

        public event EventHandler StatusChanged;
        /// <summary>
        /// The public event is raised first, then a message is logged that depends on whether the
        /// client is connected now.
        /// </summary>
        private void OnStatusChanged(object sender, EventArgs e)
        {
            OnStatusChanged();
            if (_client.IsConnected)
            {
                OnLogMessage("中心服务器已连接");
            }
            else
            {
                OnLogMessage("中心服务器连接丢失", MessageLevel.Warn);
            }
        }

        private void OnStatusChanged()
        {
            StatusChanged?.Invoke(this, EventArgs.Empty);
        }

        public override IActionResult DoWork(ServiceContext context, CancellationToken cancellationToken)
        {
            var arrImageServer = context.GetRole<IImageService>("0");
            // A failed image service lookup is returned as the result of DoWork, before any event
            // is subscribed or any client setting is changed.
            if (!arrImageServer.Success || arrImageServer.Data == null) return arrImageServer;
            var arrMonitor = context.GetRole<IPerformanceMonitorService>("1");

            _imageServer = arrImageServer.Data;
            _imageServer.GrabEvent += OnGrabEvent;

            _context = context;
            // Reconnection is driven by the loop below instead of by the client itself.
            _client.AutoReconnect = false;
            _client.NodeName = Config.ClientName;
            _client.Address = Config.Address;
            _client.Port = Config.Port;
            context.ReportStatus(ServiceState.Ready);
            // Records whether the connecting warning has already been written during the current
            // outage, so a long outage logs it only once. A live connection clears it.
            bool tipAlreadyConnected = false;

            TaskHelper.Run(() =>
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    if (!_outMessage.TryDequeue(out IMessage item))
                    {
                        Thread.Sleep(100);
                        continue;
                    }
                }
            }, true);
            while (!cancellationToken.IsCancellationRequested)
            {
                if (_client.IsConnected)
                {
                    tipAlreadyConnected = false;
                    // A notice is sent only when the monitor role resolved. Any exception while
                    // reading the counters or sending is swallowed, so one failed notice does not
                    // end the loop.
                    if (arrMonitor.Data != null)
                    {
                        try
                        {
                            NodePerformanceNotice notice = new NodePerformanceNotice()
                            {
                                TotalMemoryMBytes = arrMonitor.Data.TotalMemoryMBytes,
                                AvailableMemoryMBytes = arrMonitor.Data.AvailableMemoryMBytes,
                                CpuValue = arrMonitor.Data.CpuValue,
                                DiskValue = arrMonitor.Data.DiskValue
                            };
                            _client.SendMessage(notice);
                        }
                        catch (Exception)
                        {

                        }
                    }
                    Thread.Sleep(1000);
                    continue;
                }
                if (!tipAlreadyConnected) OnLogMessage($"正在连接中心服务器[{_client.Address}]", MessageLevel.Warn);
                tipAlreadyConnected = true;

                IsInit = false;
                // A Front board side connects as Camera_Up, and any other side as Camera_Down. If
                // Connect returns without a connection, the loop tries again at once.
                _client.Connect(Config.BoardSide == BoardSide.Front ? NodeType.Camera_Up : NodeType.Camera_Down);
            }
            // The handler is removed before disconnecting, so no further grab events are sent
            // through the closing client.
            _imageServer.GrabEvent -= OnGrabEvent;
            _client?.Disconnect();
            return ActionResult.OK;
        }

        private void OnGrabEvent(object sender, GrabEventData e)
        {
            // Runs on whatever thread raises GrabEvent. A failed send is logged with the event id
            // and is not retried.
            if (!_client.SendMessage(new Notice<GrabEventData>(e)))
            {
                _context.OutputMessage($"Send GrabEventData Error -> {e.Id}", MessageLevel.Error);
            }
        }

        public override IRoleInterface GetInterface(Type interfaceType)
        {
            return this;
        }

        public IConfigData GetConfigData()
        {
            return Config;
        }

        /// <summary>
        /// Copies the new settings into the client and drops the connection. The DoWork loop then
        /// sees no connection and reconnects using the new name, address and port.
        /// </summary>
        public IActionResult ApplyConfigData()
        {
            _client.NodeName = Config.ClientName;
            _client.Address = Config.Address;
            _client.Port = Config.Port;
            _client.Disconnect();
            return ActionResult.OK;
        }

    }

    [ServiceProvider("取图节点终端服务")]
    [ProviderVersion("1.0.0.0")]
    internal class ImageGrabNodeProvider : ServiceProvider
    {
        public override IActionResult<IServiceComponent> CreateInstance(ContainerItem containerItem)
        {
            return new ActionResult<IServiceComponent>(
                serviceInstance: new ImageGrabNode(containerItem)
            );
        }
    }

    internal class NodeConfig : ConfigDataBase
    {
        [DisplayName("采集面")]
        public BoardSide BoardSide { get; set; }
        [DisplayName("节点名称")]
        public string ClientName { get; set; } = "取图服务器A";
        /// <summary>
        /// By default the node connects to a server on the same machine at port 5000.
        /// </summary>
        [DisplayName("主机")]
        public string Address { get; set; } = "127.0.0.1";
        [DisplayName("端口号")]
        public ushort Port { get; set; } = 5000;
    }
}
