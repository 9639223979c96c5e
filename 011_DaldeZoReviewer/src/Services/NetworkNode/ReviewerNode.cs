/*
 * Keeps a ServerProxyClient connected to the central server and reports this machine's performance
 * through it. DoWork copies the node name, address and port into the client, then loops once a
 * second until cancelled. When connected, it sends a NodePerformanceNotice built from the
 * performance monitor role; otherwise it calls Connect itself. Client status changes are re-raised
 * as StatusChanged and logged, and server broadcasts are logged. ApplyConfigData drops the
 * connection so that the loop reconnects with the new settings.
 */
using System;
using System.Threading;
using DaldeZo.Core.Services;
using DaldeZo.Network;
using DaldeZo.Network.MessageBus;
using DaldeZo.Network.MessageBus.ClientSide;
using DaldeZo.Network.MessageBus.Messages;
using SysaLix.Briterio.Network;
using SysaLix.Common;
using SysaLix.Service;

namespace DaldeZo.Reviewer.Services.NetworkNode
{
    /// <summary>
    /// 在线确认节点: keeps the reviewer connected to the central server's message bus and sends
    /// this machine's performance about once a second.
    /// </summary>
    sealed class ReviewerNode : ServiceComponentBase, IConfigurable, IReviewerNode
    {
        /// <summary>
        /// Created in the constructor, so Connected, HostName and the event subscriptions work
        /// before DoWork starts.
        /// </summary>
        readonly ServerProxyClient _client;
        /// <summary>
        /// Set by DoWork; until then OnLogMessage drops its messages.
        /// </summary>
        ServiceContext _context;

        public bool Connected => _client.IsConnected;

        public string HostName => _client.Address;

        /// <summary>
        /// A blank or whitespace ClientName falls back to the machine name. The client receives
        /// this name only when DoWork starts.
        /// </summary>
        public string NodeName => string.IsNullOrWhiteSpace(Config.ClientName) ? Environment.MachineName : Config.ClientName;

        public ContainerItem ContainerItem { get; }
        public NodeConfig Config { get; } = new NodeConfig();

        public ReviewerNode(ContainerItem containerItem)
        {
            _client = new ServerProxyClient(DefaultSerializer.Instance);
            _client.StatusChanged += OnStatusChanged;
            _client.Message += OnServerMessage;
            ContainerItem = containerItem;
            // DoWork looks up the performance monitor under the key "0".
            DependencyInterface = new RoleDependent[]{
                new RoleDependent("0","PerformanceMonitor","PerformanceMonitor",typeof(IPerformanceMonitorService)),
            };
            RoleInterfaces = new[] { typeof(IReviewerNode) };
        }

        /// <summary>
        /// Broadcasts of the central server go to the log.
        /// </summary>
        void OnServerMessage(object sender, IMessage e)
        {
            if (e is BroadcastMessage broadcast)
                OnLogMessage(broadcast.Message);
        }

        public override IActionResult DoWork(ServiceContext context, CancellationToken cancellationToken)
        {
            var monitorRes = context.GetRole<IPerformanceMonitorService>("0");
            _context = context;
            // Reconnection is left to the loop below.
            _client.AutoReconnect = false;
            _client.NodeName = NodeName;
            _client.Address = Config.Address;
            _client.Port = Config.Port;

            context.ReportStatus(ServiceState.Running);

            var connecting = false;
            while (!cancellationToken.IsCancellationRequested)
            {
                if (_client.IsConnected)
                {
                    connecting = false;
                    // While the monitor has no data, nothing is sent that round.
                    if (monitorRes.Data != null)
                    {
                        _client.SendMessage(new NodePerformanceNotice
                        {
                            TotalMemoryMBytes = monitorRes.Data.TotalMemoryMBytes,
                            AvailableMemoryMBytes = monitorRes.Data.AvailableMemoryMBytes,
                            CpuValue = monitorRes.Data.CpuValue,
                            DiskValue = monitorRes.Data.DiskValue,
                        });
                    }
                }
                else
                {
                    // connecting limits the log line to the first attempt of each outage; it
                    // resets once the client is connected.
                    if (!connecting)
                        OnLogMessage("正在连接中心服务器[" + _client.Address + "]", MessageLevel.Error);
                    connecting = true;
                    _client.Connect(NodeType.Reviewer);
                }
                // Waits a second, but returns at once on cancellation, so the pause does not delay
                // shutdown.
                cancellationToken.WaitHandle.WaitOne(1000);
            }
            _client.Disconnect();
            return ActionResult.OK;
        }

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
        /// Listeners hear of the change, with this node as sender, before it is logged.
        /// </summary>
        void OnStatusChanged(object sender, EventArgs e)
        {
            StatusChanged?.Invoke(this, EventArgs.Empty);
            if (_client.IsConnected)
                OnLogMessage("中心服务器已连接");
            else
                OnLogMessage("中心服务器连接丢失", MessageLevel.Error);
        }

        public IConfigData GetConfigData() => Config;

        public IActionResult ApplyConfigData()
        {
            // Only the address and port are applied here; a changed ClientName waits for the next
            // DoWork.
            _client.Address = Config.Address;
            _client.Port = Config.Port;
            // The loop reconnects with the new address and port.
            _client.Disconnect();
            return ActionResult.OK;
        }
    }
}
