/*
 * Runs as a hosted service that keeps a client connected to a central server and, while connected,
 * sends this node's memory, CPU and disk figures once a second. The constructor wires the client
 * events and declares the inspector service and performance monitor roles that DoWork reads by
 * key. DoWork copies the config into the client, reports Started, then loops until cancellation:
 * it reconnects when the link is down and sends performance data when it is up. ApplyConfigData
 * pushes a new address and port and then disconnects, so the running loop reconnects to the new
 * endpoint. Client status changes raise StatusChanged and log the new link state.
 */
using DaldeZo.Common;
using DaldeZo.Common.Dto;
using DaldeZo.Common.Points;
using DaldeZo.Common.Work;
using DaldeZo.Core.Inspector;
using DaldeZo.Core.Services;
using DaldeZo.InspectorServer.Properties;
using DaldeZo.Network;
using DaldeZo.Network.MessageBus;
using DaldeZo.Network.MessageBus.ClientSide;
using DaldeZo.Network.MessageBus.Messages;
using SysaLix.Briterio;
using SysaLix.Briterio.Network;
using SysaLix.Briterio.Threading;
using SysaLix.Common;
using SysaLix.Service;
using SysaLix.Service.WindowsForms;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Threading;

namespace DaldeZo.InspectorServer.Services.NetworkNode
{
    /// <summary>
    /// 检测服务器
    /// </summary>
    sealed class InspectorNode : ServiceComponentBase, IConfigurable, Services.IInspectorNode
    {
        /// <summary>
        /// Created once and reused across every reconnect for the life of the component.
        /// </summary>
        readonly ServerProxyClient _client;
        /// <summary>
        /// Set in DoWork; until then OnLogMessage drops messages, because it calls through a
        /// null-conditional.
        /// </summary>
        ServiceContext _context;

        public bool IsInit { get; private set; }

        public bool Connected => _client.IsConnected;

        public string HostName => _client.Address;

        /// <summary>
        /// An empty or whitespace ClientName falls back to the machine name.
        /// </summary>
        public string NodeName => string.IsNullOrWhiteSpace(Config.ClientName) ? Environment.MachineName : Config.ClientName;

        public ContainerItem ContainerItem { get; }
        public NodeConfig Config { get; } = new NodeConfig();

        public InspectorNode(ContainerItem containerItem)
        {
            _client = new ServerProxyClient(DefaultSerializer.Instance);
            _client.StatusChanged += OnStatusChanged;
            _client.Message += OnServerMessage;
            ContainerItem = containerItem;
            // The keys "0" and "1" are the role keys DoWork passes to GetRole.
            DependencyInterface = new RoleDependent[]{
                new RoleDependent("0","IInspectorService","IInspectorService",typeof(DaldeZo.Core.Inspector.IInspectorService)),
                new RoleDependent("1","PerformanceMonitor","PerformanceMonitor",typeof(IPerformanceMonitorService)),
            };
            RoleInterfaces = new[] { typeof(Services.IInspectorNode) };

        }
        void OnBroadcastMessage(object sender, BroadcastMessage e)
        {
            OnLogMessage(e.Message);
        }
        /// <summary>
        /// 处理服务器消息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnServerMessage(object sender, IMessage e)
        {
        }


        public override IActionResult DoWork(ServiceContext context, CancellationToken cancellationToken)
        {
            // Data is read on every pass, so sending is skipped while the monitor has no data.
            var monitorRes = context.GetRole<IPerformanceMonitorService>("1");
            _context = context;
            // Automatic reconnect is off because the loop below calls Connect itself whenever the
            // link is down.
            _client.AutoReconnect = false;
            _client.NodeName = string.IsNullOrWhiteSpace(Config.ClientName) ? Environment.MachineName : Config.ClientName;
            _client.Address = Config.Address;
            _client.Port = Config.Port;

            context.ReportStatus(ServiceState.Started);

            // Here connected becomes true after a connection attempt has been logged and is reset
            // once the link is up, so the error is logged once per outage rather than on every
            // retry.
            var connected = false;
            while (!cancellationToken.IsCancellationRequested)
            {
                if (_client.IsConnected)
                {
                    connected = false;
                    if (monitorRes.Data != null)
                    {
                        try
                        {
                            NodePerformanceNotice msg = new NodePerformanceNotice()
                            {
                                TotalMemoryMBytes = monitorRes.Data.TotalMemoryMBytes,
                                AvailableMemoryMBytes = monitorRes.Data.AvailableMemoryMBytes,
                                CpuValue = monitorRes.Data.CpuValue,
                                DiskValue = monitorRes.Data.DiskValue,
                            };
                            //发送节点性能
                            _client.SendMessage(msg);
                        }
                        catch (Exception)
                        {
                            OnLogMessage("正在连接中心服务器[" + _client.Address + "]", MessageLevel.Error);
                        }
                    }
                    // Sets the one-second interval between notices; cancellation is also checked
                    // only once per second while connected.
                    Thread.Sleep(1000);
                }
                else
                {
                    if (!connected)
                    {
                        OnLogMessage("正在连接中心服务器[" + _client.Address + "]", MessageLevel.Error);
                    }
                    connected = true;
                    // The disconnected branch has no sleep, so the retry pace depends on how long
                    // Connect takes.
                    IsInit = false;
                    _client.Connect(NodeType.Inspector);
                }
            }
            // Reached only after cancellation, which closes the link before the service reports
            // its result.
            _client?.Disconnect();
            return ActionResult.OK;
        }

        /// <summary>
        /// Returns this node for every requested interface type.
        /// </summary>
        public override IRoleInterface GetInterface(Type interfaceType)
        {
            return this;
        }

        void OnLogMessage(string message, MessageLevel level = MessageLevel.Info)
        {
            _context?.OutputMessage(message, level);
        }
        public event EventHandler StatusChanged;
        /// <summary>
        /// Raises StatusChanged first, then logs according to IsConnected at the moment the handler
        /// runs.
        /// </summary>
        void OnStatusChanged(object sender, EventArgs e)
        {
            OnStatusChanged();
            if (_client.IsConnected)
            {
                OnLogMessage("中心服务器已连接");
            }
            else
            {
                OnLogMessage("中心服务器连接丢失", MessageLevel.Error);
            }
        }
        void OnStatusChanged()
        {
            StatusChanged?.Invoke(this, EventArgs.Empty);
        }

        public IConfigData GetConfigData() => Config;

        /// <summary>
        /// Disconnecting makes the DoWork loop see the link as down and reconnect using the new
        /// address and port.
        /// </summary>
        public IActionResult ApplyConfigData()
        {
            _client.Address = Config.Address;
            _client.Port = Config.Port;
            _client.Disconnect();
            return ActionResult.OK;
        }
    }
    class NodeConfig : ConfigDataBase
    {
        [DisplayName("节点名称")]
        public string ClientName { get; set; }
        [DisplayName("主机")]
        public string Address { get; set; } = "127.0.0.1";
        [DisplayName("端口号")]
        public ushort Port { get; set; } = 5000;
    }
}
