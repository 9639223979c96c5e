/*
 * Server-side proxies for the nodes that connect to the central server. NodeClientContext is the
 * per-connection TCP session: it numbers session messages with PackId, parks incoming session
 * messages in a pipe where SendWait and ReplyWait pick up replies, and raises Message for the
 * rest. NodeClientBase listens to that event, feeds performance notices into PerformanceInfo and
 * offers other messages to the subclass before raising UnhandledMessageReceived. The inspector,
 * machine and reviewer clients also open a WCF net.tcp channel to the node's address on a fixed
 * port and dispose it when the TCP connection closes. The inspector and machine clients also
 * reconnect a closed channel before their calls.
 */
using DaldeZo.Common;
using DaldeZo.Common.Dto;
using DaldeZo.Common.MessageBus;
using DaldeZo.Common.MessageBus.Messages;
using DaldeZo.Core.Inspector;
using DaldeZo.Core.Machine;
using DaldeZo.Core.Reviewer;
using DaldeZo.Core.Storage;
using DaldeZo.Network;
using DaldeZo.Network.ServerSide;
using DaldeZo.Network.WCF;
using SysaLix.Common;
using System;
using System.Runtime.CompilerServices;
using System.ServiceModel;

namespace DaldeZo.Core.MessageBus.ServerSide
{
    /// <summary>
    /// Forwards IInspectorServer calls to the node's InspectorServer endpoint. Every forwarding
    /// method except Keep runs CheckWCF first and returns its failure unchanged. Any exception from
    /// the check or the proxy becomes ActionResult(-1, message, exception) instead of propagating.
    /// </summary>
    public class InspectorNodeClient : NodeClientBase, IInspectorServer
    {
        /// <summary>
        /// _wcfClient carries the inspection calls. _tcpClient is the same context the base class
        /// listens to, and it supplies the node's name and address for Connect.
        /// </summary>
        private readonly Client<IInspectorServer> _wcfClient;
        private readonly NodeClientContext _tcpClient;

        /// <summary>
        /// Timeouts (one minute per call, 30 seconds to connect) and the keep-alive handler are set
        /// before the first connect. The result is turned into a bool for ChannelConnected; later
        /// reconnects in CheckWCF do not update it.
        /// </summary>
        public InspectorNodeClient(NodeClientContext client) : base(client, NodeType.PixelProcessNode)
        {
            _tcpClient = client;
            _wcfClient = new Client<IInspectorServer>();
            _wcfClient.CommunicationTimeout = TimeSpan.FromMinutes(1);
            _wcfClient.ConnectTimeout = TimeSpan.FromSeconds(30);
            _wcfClient.CommunicationTimeout = TimeSpan.FromMinutes(1);
            _wcfClient.KeepAlive += ClientKeepAlive;
            ChannelConnected = Connect();
        }

        private ActionResult Connect()
        {
            int port = 6002;
            if (_tcpClient.ClientName.StartsWith("分析运算节点") && _tcpClient.ClientName.EndsWith("-2"))
                port = 6003;

            return _wcfClient.Connect(string.Format("net.tcp://{0}:{1}/InspectorServer", _tcpClient.ClientAddress, port));
        }

        public bool ChannelConnected { get; set; }

        /// <summary>
        /// Claims no TCP message, so every non-performance message from this node goes on to
        /// UnhandledMessageReceived.
        /// </summary>
        protected override bool HandleMessage(IMessage message)
        {
            return false;
        }

        /// <summary>
        /// An Open channel returns OK at once. A Closed channel takes a lock on the WCF client,
        /// checks again and reconnects, so callers queued on the lock find it Open and do not
        /// connect a second time. Any other state fails with "未建立WCF通道" and no reconnect is tried.
        /// </summary>
        private ActionResult CheckWCF()
        {
            if (_wcfClient.ChannelState == ChannelState.Open)
                return ActionResult.OK;

            if (_wcfClient.ChannelState == ChannelState.Closed)
            {
                lock (_wcfClient)
                {
                    if (_wcfClient.ChannelState == ChannelState.Open)
                        return ActionResult.OK;

                    return Connect();
                }
            }

            return new ActionResult(-1, "未建立WCF通道");
        }

        public ActionResult GetBuildTime(out string buildTime)
        {
            // Out values are set before the try so every failure path still returns defined ones;
            // here that is an empty string.
            buildTime = string.Empty;

            try
            {
                var result = CheckWCF();
                // ActionResult converts to bool. A failed check is handed back unchanged and the
                // proxy is not touched.
                if (!result) return result;

                return _wcfClient.Proxy.GetBuildTime(out buildTime);
            }
            catch (Exception ex)
            {
                return new ActionResult(-1, ex.Message, ex);
            }
        }

        /// <summary>
        /// Pings only an Open channel and never reconnects. An exception from the proxy reaches the
        /// caller, which for the keep-alive event is ClientKeepAlive.
        /// </summary>
        public void Keep()
        {
            if (_wcfClient.ChannelState == ChannelState.Open)
                _wcfClient.Proxy.Keep();
        }

        /// <summary>
        /// GetTaskStatus, PopResult, Confirm and Cancel all identify the task by a Guid. status
        /// stays null on any failure.
        /// </summary>
        public ActionResult GetTaskStatus(Guid taskId, out InspectionInfo status)
        {
            status = null;

            try
            {
                var result = CheckWCF();
                if (!result) return result;

                return _wcfClient.Proxy.GetTaskStatus(taskId, out status);
            }
            catch (Exception ex)
            {
                return new ActionResult(-1, ex.Message, ex);
            }
        }

        /// <summary>
        /// Runs on the WCF client's KeepAlive event and drops any exception, so a failed ping does
        /// not escape into that event's raiser.
        /// </summary>
        private void ClientKeepAlive(object sender, EventArgs e)
        {
            try
            {
                Keep();
            }
            catch { }
        }

        /// <summary>
        /// The node's connection is gone: its WCF channel and keep-alive timer go with it.
        /// </summary>
        protected override void OnClientClosed(object sender, EventArgs e)
        {
            // Unsubscribing before Dispose keeps a late KeepAlive from reaching a disposed client
            // through this handler.
            _wcfClient.KeepAlive -= ClientKeepAlive;
            _wcfClient.Dispose();
        }

        public ActionResult StartInspect(InspectionCommand command)
        {
            try
            {
                var result = CheckWCF();
                if (!result) return result;

                return _wcfClient.Proxy.StartInspect(command);
            }
            catch (Exception ex)
            {
                return new ActionResult(-1, ex.Message, ex);
            }
        }

        /// <summary>
        /// On any failure blockResult stays null and isFinished stays false, so isFinished means
        /// nothing unless the ActionResult succeeded.
        /// </summary>
        public ActionResult PopResult(Guid taskId, out BlockResult blockResult, out bool isFinished)
        {
            blockResult = null;
            isFinished = false;

            try
            {
                var result = CheckWCF();
                if (!result) return result;

                return _wcfClient.Proxy.PopResult(taskId, out blockResult, out isFinished);
            }
            catch (Exception ex)
            {
                return new ActionResult(-1, ex.Message, ex);
            }
        }

        public ActionResult Confirm(Guid taskId, string blockId)
        {
            try
            {
                var result = CheckWCF();
                if (!result) return result;

                return _wcfClient.Proxy.Confirm(taskId, blockId);
            }
            catch (Exception ex)
            {
                return new ActionResult(-1, ex.Message, ex);
            }
        }

        public ActionResult Clear()
        {
            try
            {
                var result = CheckWCF();
                if (!result) return result;

                return _wcfClient.Proxy.Clear();
            }
            catch (Exception ex)
            {
                return new ActionResult(-1, ex.Message, ex);
            }
        }

        public ActionResult ExportFlawCadImage(ExportFlawCadImageCommand command)
        {
            try
            {
                var result = CheckWCF();
                if (!result) return result;

                return _wcfClient.Proxy.ExportFlawCadImage(command);
            }
            catch (Exception ex)
            {
                return new ActionResult(-1, ex.Message, ex);
            }
        }

        public ActionResult Cancel(Guid taskId)
        {
            try
            {
                var result = CheckWCF();
                if (!result) return result;

                return _wcfClient.Proxy.Cancel(taskId);
            }
            catch (Exception ex)
            {
                return new ActionResult(-1, ex.Message, ex);
            }
        }

        public ActionResult Update()
        {
            try
            {
                var result = CheckWCF();
                if (!result) return result;

                return _wcfClient.Proxy.Update();
            }
            catch (Exception ex)
            {
                return new ActionResult(-1, ex.Message, ex);
            }
        }
    }

    /// <summary>
    /// Uses the same channel handling as InspectorNodeClient, against MachineServer on fixed port
    /// 6004, and serves both IMachineServer and IMachineController. Every forwarding method except
    /// Keep and ShowAlarmPanel checks the channel first and turns exceptions into ActionResult(-1,
    /// ...).
    /// </summary>
    public class MachineNodeClient : NodeClientBase, IMachineServer, IMachineController
    {
        private readonly Client<IMachineServer> _wcfClient;
        private readonly NodeClientContext _tcpClient;

        public MachineNodeClient(NodeClientContext client) : base(client, NodeType.MachineNode)
        {
            _tcpClient = client;
            _wcfClient = new Client<IMachineServer>();
            _wcfClient.CommunicationTimeout = TimeSpan.FromMinutes(1);
            _wcfClient.ConnectTimeout = TimeSpan.FromSeconds(30);
            _wcfClient.CommunicationTimeout = TimeSpan.FromMinutes(1);
            _wcfClient.KeepAlive += ClientKeepAlive;
            ChannelConnected = Connect();
        }

        private ActionResult Connect()
        {
            int port = 6004;
            return _wcfClient.Connect(string.Format("net.tcp://{0}:{1}/MachineServer", _tcpClient.ClientAddress, port));
        }

        public bool ChannelConnected { get; set; }

        protected override bool HandleMessage(IMessage message)
        {
            return false;
        }

        /// <summary>
        /// Follows the same rules as the inspector client's CheckWCF: Open passes, Closed
        /// reconnects under the lock, and any other state fails.
        /// </summary>
        private ActionResult CheckWCF()
        {
            if (_wcfClient.ChannelState == ChannelState.Open)
                return ActionResult.OK;

            if (_wcfClient.ChannelState == ChannelState.Closed)
            {
                lock (_wcfClient)
                {
                    if (_wcfClient.ChannelState == ChannelState.Open)
                        return ActionResult.OK;

                    return Connect();
                }
            }

            return new ActionResult(-1, "未建立WCF通道");
        }

        private void ClientKeepAlive(object sender, EventArgs e)
        {
            try
            {
                Keep();
            }
            catch { }
        }

        /// <summary>
        /// The node's connection is gone: its WCF channel and keep-alive timer go with it.
        /// </summary>
        protected override void OnClientClosed(object sender, EventArgs e)
        {
            _wcfClient.KeepAlive -= ClientKeepAlive;
            _wcfClient.Dispose();
        }

        public void Keep()
        {
            if (_wcfClient.ChannelState == ChannelState.Open)
                _wcfClient.Proxy.Keep();
        }

        public ActionResult SendCommand(Machine.Command command)
        {
            try
            {
                var result = CheckWCF();
                if (!result) return result;

                return _wcfClient.Proxy.SendCommand(command);
            }
            catch (Exception ex)
            {
                return new ActionResult(-1, ex.Message, ex);
            }
        }

        public ActionResult MuteAlarmSound()
        {
            try
            {
                var result = CheckWCF();
                if (!result) return result;

                return _wcfClient.Proxy.MuteAlarmSound();
            }
            catch (Exception ex)
            {
                return new ActionResult(-1, ex.Message, ex);
            }
        }

        public ActionResult ClearAlarm()
        {
            try
            {
                var result = CheckWCF();
                if (!result) return result;

                return _wcfClient.Proxy.ClearAlarm();
            }
            catch (Exception ex)
            {
                return new ActionResult(-1, ex.Message, ex);
            }
        }

        /// <summary>
        /// data stays null on failure, including when the channel is neither Open nor Closed.
        /// </summary>
        public ActionResult GetMachineStatus(out MachineStatusData data)
        {
            data = null;
            try
            {
                var result = CheckWCF();
                if (!result) return result;

                return _wcfClient.Proxy.GetMachineStatus(out data);
            }
            catch (Exception ex)
            {
                return new ActionResult(-1, ex.Message, ex);
            }
        }

        public ActionResult ShowControlPanel()
        {
            try
            {
                var result = CheckWCF();
                if (!result) return result;

                return _wcfClient.Proxy.ShowControlPanel();
            }
            catch (Exception ex)
            {
                return new ActionResult(-1, ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns OK locally without checking the channel or calling the node.
        /// </summary>
        public ActionResult ShowAlarmPanel()
        {
            return ActionResult.OK;
        }

        /// <summary>
        /// boardInfo stays null when the check fails or the call throws.
        /// </summary>
        public ActionResult PeekBoard(out MachineBoardInfo boardInfo)
        {
            boardInfo = null;
            try
            {
                var result = CheckWCF();
                if (!result) return result;

                return _wcfClient.Proxy.PeekBoard(out boardInfo);
            }
            catch (Exception ex)
            {
                return new ActionResult(-1, ex.Message, ex);
            }
        }

        public ActionResult RemoveBoard(string id)
        {
            try
            {
                var result = CheckWCF();
                if (!result) return result;

                return _wcfClient.Proxy.RemoveBoard(id);
            }
            catch (Exception ex)
            {
                return new ActionResult(-1, ex.Message, ex);
            }
        }

        public ActionResult SetLotNumber(string lotNumber, string template)
        {
            try
            {
                var result = CheckWCF();
                if (!result) return result;

                return _wcfClient.Proxy.SetLotNumber(lotNumber, template);
            }
            catch (Exception ex)
            {
                return new ActionResult(-1, ex.Message, ex);
            }
        }

        public ActionResult SetNextSequenceNO(int nextSequenceNO)
        {
            try
            {
                var result = CheckWCF();
                if (!result) return result;

                return _wcfClient.Proxy.SetNextSequenceNO(nextSequenceNO);
            }
            catch (Exception ex)
            {
                return new ActionResult(-1, ex.Message, ex);
            }
        }

        /// <summary>
        /// 0 is also the value on failure, so the ActionResult must be checked before trusting it.
        /// </summary>
        public ActionResult PeekNextSequenceNO(out int nextSequenceNO)
        {
            nextSequenceNO = 0;
            try
            {
                var result = CheckWCF();
                if (!result) return result;

                return _wcfClient.Proxy.PeekNextSequenceNO(out nextSequenceNO);
            }
            catch (Exception ex)
            {
                return new ActionResult(-1, ex.Message, ex);
            }
        }
    }

    /// <summary>
    /// Common TCP side of every node client. It hooks the context's Message and Closed events in
    /// its constructor, keeps per-node performance figures and routes each message to the subclass
    /// first.
    /// </summary>
    public abstract class NodeClientBase : INodeClient
    {
        private readonly NodeClientContext _client;

        /// <summary>
        /// Name and NodeIpAddress are copied once in the constructor, so a later change of
        /// ClientName on the context is not seen here.
        /// </summary>
        public string Name { get; }
        public string NodeIpAddress { get; }
        public NodeType NodeType { get; }
        public ClientPerformanceInfo PerformanceInfo { get; }
        public NodeClientContext ClientContext => _client;

        /// <summary>
        /// Goes through the context's Send, which gives session messages a new PackId.
        /// </summary>
        public void SendMessage(BroadcastMessage message) => _client.Send(message);

        public event EventHandler<IMessage> UnhandledMessageReceived;

        protected NodeClientBase(NodeClientContext client, NodeType nodeType)
        {
            _client = client;
            _client.Message += OnClientMessage;
            _client.Closed += OnClientClosed;
            NodeType = nodeType;
            Name = client.ClientName;
            NodeIpAddress = client.ClientAddress;
            // Created with Name as read at construction.
            PerformanceInfo = new ClientPerformanceInfo(Name);
        }

        /// <summary>
        /// Does nothing by default; clients that own a WCF channel override it to release the
        /// channel.
        /// </summary>
        protected virtual void OnClientClosed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Performance notices are consumed here and never reach HandleMessage or listeners. Other
        /// messages go to HandleMessage: true marks them handled on the event args, and false
        /// raises UnhandledMessageReceived, which may have no subscribers.
        /// </summary>
        private void OnClientMessage(object sender, ClientMessageEventArg e)
        {
            if (e.Message is NodePerformanceNotice n)
            {
                PerformanceInfo.Update(n);
                return;
            }

            if (HandleMessage(e.Message))
                e.Handle();
            else
                UnhandledMessageReceived?.Invoke(this, e.Message);
        }
        protected abstract bool HandleMessage(IMessage message);
    }

    /// <summary>
    /// One TCP connection to a node. Outgoing session messages draw their PackId from one counter.
    /// Incoming ones are pushed into a pipe, where a wait handle registered under the same id can
    /// collect them.
    /// </summary>
    public class NodeClientContext : ClientContextBase
    {
        private readonly CentralServer _server;
        public string ClientName { get; protected set; }
        public NodeType NodeType { get; protected set; }
        public string ClientAddress { get; protected set; }
        public string MachineName { get; protected set; }

        /// <summary>
        /// Holds incoming session messages for the waiters registered by SendWait and ReplyWait.
        /// </summary>
        private readonly MessagePipe _incomingMessagePipe = new MessagePipe();
        /// <summary>
        /// Shared by CreateMessage, Send and SendWait. All three increment it while holding the
        /// lock on this, since a Synchronized instance method locks the instance. Ids therefore
        /// stay distinct within a context until the int wraps past int.MaxValue into negatives.
        /// </summary>
        private int _packId = 0;

        /// <summary>
        /// Reads the remote IP from the pack server for ClientAddress and discards the port. Name
        /// and type stay unset until SyncInfo.
        /// </summary>
        public NodeClientContext(CentralServer server, IntPtr connectionId, IntPtr clientId, IMessageSerializer serializer) : base(server.TcpPackServer, connectionId, clientId, serializer)
        {
            _server = server;
            { server.TcpPackServer.GetRemoteAddress(connectionId, out var ip, out var _); ClientAddress = ip; }
        }

        /// <summary>
        /// Sends a hello with the server's name and waits up to 5000 ms for the NodeClientInfo
        /// answered under the same PackId. On success NodeType and ClientName are taken from it; on
        /// timeout it returns false and both stay as they were. The using block disposes the wait
        /// handle either way.
        /// </summary>
        public bool SyncInfo()
        {
            using (var wh = SendWait(new CentralServerHello(_server.Name)))
            {
                NodeClientInfo reply;
                if (wh.Wait(out reply, 5000))
                {
                    NodeType = reply.NodeType;
                    ClientName = reply.ClientName;
                    return true;
                }
                else return false;
            }
        }

        /// <summary>
        /// Every session message, reply or not, goes into the pipe and never raises Message. Only
        /// other messages reach OnMessage and, from there, NodeClientBase.
        /// </summary>
        public override void ProcessMessage(IMessage message)
        {
            if (message is ISessionMessage s)
                _incomingMessagePipe.Push(s);
            else OnMessage(message);
        }

        public event EventHandler<ClientMessageEventArg> Message;

        /// <summary>
        /// Gives session messages an id at creation, before action runs, so action can read it.
        /// Passing the result to Send or SendWait assigns yet another id that replaces this one.
        /// </summary>
        public T CreateMessage<T>(Action<T> action = null) where T : IMessage, new()
        {
            var message = new T();
            if (message is ISessionMessage s)
                lock (this)
                    s.PackId = _packId++;
            action?.Invoke(message);
            return message;
        }

        /// <summary>
        /// Copies the request's PackId so the answer pairs with its request. The counter is not
        /// advanced.
        /// </summary>
        public T CreateReply<T>(ISessionMessage fromMessage, Action<T> action = null) where T : ISessionMessage, new()
        {
            var message = new T() { PackId = fromMessage.PackId };
            action?.Invoke(message);
            return message;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Send<T>(T message) where T : IMessage
        {
            if (message is ISessionMessage s)
                s.PackId = _packId++;
            SendMessage(message);
        }

        /// <summary>
        /// The wait is registered before sending so a reply arriving quickly is not missed. If
        /// sending throws, the wait is cancelled and the exception rethrown. Otherwise the caller
        /// waits on and disposes the returned handle, as SyncInfo does.
        /// </summary>
        public MessageWaitHandle SendWait(ISessionMessage message)
        {
            lock (this)
                message.PackId = _packId++;
            var waitHandle = _incomingMessagePipe.WaitMessage(message.PackId);
            try
            {
                SendMessage(message);
                return waitHandle;
            }
            catch
            {
                _incomingMessagePipe.CancelWait(message.PackId);
                throw;
            }
        }

        /// <summary>
        /// Answers under the request's id without touching the counter.
        /// </summary>
        public void Reply(ISessionMessage fromMessage, ISessionMessage message)
        {
            message.PackId = fromMessage.PackId;
            SendMessage(message);
        }

        /// <summary>
        /// Like Reply, but also waits for the next message under that id, so an exchange can
        /// continue on one PackId. The wait is set up before sending for the same reason as in
        /// SendWait.
        /// </summary>
        public MessageWaitHandle ReplyWait(ISessionMessage fromMessage, ISessionMessage message)
        {
            message.PackId = fromMessage.PackId;
            var waitHandle = _incomingMessagePipe.WaitMessage(message.PackId);
            try
            {
                SendMessage(message);
                return waitHandle;
            }
            catch
            {
                _incomingMessagePipe.CancelWait(message.PackId);
                throw;
            }
        }

        /// <summary>
        /// Wraps the message in ClientMessageEventArg so handlers can mark it handled.
        /// </summary>
        protected virtual void OnMessage(IMessage e)
        {
            Message?.Invoke(this, new ClientMessageEventArg(e));
        }
    }

    /// <summary>
    /// Keeps a WCF channel to the node's Reviewer endpoint on fixed port 6005 alive and forwards no
    /// calls of its own.
    /// </summary>
    public class ReviewerNodeClient : NodeClientBase
    {
        private readonly Client<IReviewer> _wcfClient;
        private readonly NodeClientContext _tcpClient;

        public ReviewerNodeClient(NodeClientContext client) : base(client, NodeType.MachineNode)
        {
            _tcpClient = client;
            _wcfClient = new Client<IReviewer>();
            _wcfClient.CommunicationTimeout = TimeSpan.FromMinutes(1);
            _wcfClient.ConnectTimeout = TimeSpan.FromSeconds(30);
            _wcfClient.CommunicationTimeout = TimeSpan.FromMinutes(1);
            _wcfClient.KeepAlive += ClientKeepAlive;
            ChannelConnected = Connect();
        }

        private ActionResult Connect()
        {
            int port = 6005;
            return _wcfClient.Connect(string.Format("net.tcp://{0}:{1}/Reviewer", _tcpClient.ClientAddress, port));
        }

        public bool ChannelConnected { get; set; }

        protected override bool HandleMessage(IMessage message)
        {
            return false;
        }

        private ActionResult CheckWCF()
        {
            if (_wcfClient.ChannelState == ChannelState.Open)
                return ActionResult.OK;

            if (_wcfClient.ChannelState == ChannelState.Closed)
            {
                lock (_wcfClient)
                {
                    if (_wcfClient.ChannelState == ChannelState.Open)
                        return ActionResult.OK;

                    return Connect();
                }
            }

            return new ActionResult(-1, "未建立WCF通道");
        }

        private void ClientKeepAlive(object sender, EventArgs e)
        {
            try
            {
                Keep();
            }
            catch { }
        }

        /// <summary>
        /// The node's connection is gone: its WCF channel and keep-alive timer go with it.
        /// </summary>
        protected override void OnClientClosed(object sender, EventArgs e)
        {
            _wcfClient.KeepAlive -= ClientKeepAlive;
            _wcfClient.Dispose();
        }

        public void Keep()
        {
            if (_wcfClient.ChannelState == ChannelState.Open)
                _wcfClient.Proxy.Keep();
        }
    }

    /// <summary>
    /// Has no WCF channel and only uses the base TCP handling. Because HandleMessage returns false,
    /// every non-performance message is raised as unhandled.
    /// </summary>
    public class StorageNodeClient : NodeClientBase
    {
        public StorageNodeClient(NodeClientContext client) : base(client, NodeType.StorageNode)
        {
        }

        protected override bool HandleMessage(IMessage message)
        {
            return false;
        }
    }


}
