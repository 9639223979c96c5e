/*
 * Accepts TCP connections from nodes, wraps each one in a typed node client once the node has
 * reported its type, and keeps a shared list of live node clients for broadcasting. OnCreateClient
 * builds a NodeClientContext that carries the serializer. OnClientConnected then calls SyncInfo on
 * a pool thread and picks a wrapper from the node's NodeType. OnClientDisconnected removes the
 * wrapper built on that same context. Every access to _nodeClients inside this class locks the
 * list itself. Messages that a node client leaves unhandled are raised again as ClientMessage,
 * with the server as sender.
 */
using DaldeZo.Common.Dto;
using DaldeZo.Common.MessageBus;
using DaldeZo.Common.MessageBus.Messages;
using DaldeZo.Network;
using DaldeZo.Network.Messages;
using DaldeZo.Network.ServerSide;
using HPSocket;
using SysaLix.Common;
using SysaLix.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DaldeZo.Core.MessageBus.ServerSide
{
    public class CentralServer : HostBase<NodeClientContext>
    {
        /// <summary>
        /// Handed to every NodeClientContext that OnCreateClient creates.
        /// </summary>
        private readonly IMessageSerializer _serializer;

        public string Name { get; } = "CentralHost";

        /// <summary>
        /// Leaves address and port to the base class defaults.
        /// </summary>
        public CentralServer(IMessageSerializer serializer)
        {
            _serializer = serializer;
        }

        public CentralServer(string address, ushort port, IMessageSerializer serializer)
            : base(address, port)
        {
            _serializer = serializer;
        }

        /// <summary>
        /// Returns the live list, not a snapshot; code that enumerates it should lock on it, as
        /// this class does, because Add runs on a pool thread.
        /// </summary>
        public SysaLix.Briterio.Collections.ObservableList<INodeClient> NodeClients => _nodeClients;

        private readonly SysaLix.Briterio.Collections.ObservableList<INodeClient>
            _nodeClients = new SysaLix.Briterio.Collections.ObservableList<INodeClient>();

        protected override void OnClientConnected(NodeClientContext e)
        {
            var  client = e;
            // The info exchange runs off the connect callback, so base.OnClientConnected runs
            // before the client appears in the list.
            Task.Run(() =>
            {
                // When SyncInfo fails, nothing is added and the context is not disposed here.
                if (client.SyncInfo())
                {
                    NodeClientBase nodeServerClient;
                    switch (client.NodeType)
                    {
                        // Both gyroscope types map to ImageGrabNodeClient and differ only in side;
                        // for example, GyroscopeRight gives BoardSide.Right.
                        case NodeType.GyroscopeLeft: nodeServerClient = new ImageGrabNodeClient(client
                                , BoardSide.Left); break;
                        case NodeType.GyroscopeRight: nodeServerClient = new ImageGrabNodeClient(client
                                , BoardSide.Right); break;
                        case NodeType.Inspector: nodeServerClient = new InspectorNodeClient(client); break;
                        case NodeType.RfidStorage: nodeServerClient = new StorageNodeClient(client); break;
                        case NodeType.Machine: nodeServerClient = new MachineNodeClient(client); break;
                        case NodeType.Reviewer: nodeServerClient = new ReviewerNodeClient(client); break;
                        // For an unrecognised node type the connection context is disposed and
                        // nothing is listed.
                        default:
                            nodeServerClient = null;
                            client.Dispose();
                            break;
                    }
                    if (nodeServerClient != null)
                    {
                        // Messages the wrapper does not handle surface through ClientMessage.
                        nodeServerClient.UnhandledMessageReceived += UnhandledMessageReceived;
                        lock (_nodeClients) _nodeClients.Add(nodeServerClient);
                    }
                }
            });
            base.OnClientConnected(e);
        }

        protected override void OnClientDisconnected(NodeClientContext e)
        {
            lock (_nodeClients)
            {
                // Matches by reference to the context the wrapper was built on; a disconnect for a
                // context that never entered the list does nothing.
                var nodeServerClient = _nodeClients.FirstOrDefault(d => ReferenceEquals(d.ClientContext, e));
                if (nodeServerClient != null)
                    _nodeClients.Remove(nodeServerClient);
            }
            base.OnClientDisconnected(e);
        }

        private void UnhandledMessageReceived(object sender, IMessage e)
        {
            OnClientMessage(e);
        }

        protected override NodeClientContext OnCreateClient(IServer sender, IntPtr connId, IntPtr client)
        {
            var c = new NodeClientContext(this, connId, client,_serializer);
            return c;
        }

        /// <summary>
        /// Sends under the list lock, so list changes wait until the loop ends; returns OK whatever
        /// the individual sends do.
        /// </summary>
        public ActionResult BroadcastMessages(BroadcastMessage message)
        {
            lock (_nodeClients)
            {
                foreach (var nodeClient in _nodeClients)
                {
                    nodeClient.SendMessage(message);
                }
            }
            return ActionResult.OK;
        }

        /// <summary>
        /// Raised for each message a node client reports as unhandled.
        /// </summary>
        public event EventHandler<IMessage> ClientMessage;

        protected virtual void OnClientMessage(IMessage e)
        {
            ClientMessage?.Invoke(this, e);
        }
    }

    /// <summary>
    /// Carries one message plus a handled flag that can be set only once.
    /// </summary>
    public sealed class ClientMessageEventArg : EventArgs
    {
        public ClientMessageEventArg(IMessage message)
        {
            Message = message;
        }

        public IMessage Message { get; }

        public void Handle()
        {
            // A second call to Handle throws InvalidOperationException.
            if (IsHandled) throw new InvalidOperationException();
            IsHandled = true;
        }

        public bool IsHandled { get; private set; }
    }
}
