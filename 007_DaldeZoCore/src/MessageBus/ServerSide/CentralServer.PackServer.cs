using System;
using System.Linq;
using DaldeZo.Network.MessageBus.Messages;
using SysaLix.Briterio.Collections;
using SysaLix.Briterio.Network;
using SysaLix.Briterio.Network.ServerSide;
using SysaLix.Common;

namespace DaldeZo.Core.MessageBus.ServerSide
{
    /// <summary>
    /// The central hub on 014's pack server (the generation the nodes' ServerProxyClient talks to).
    /// Each handshaken connection is greeted (Server2NodeContext.SyncInfo); a node that answers with
    /// its NodeClientInfo is wrapped in a DefaultClient and listed in NodeClients until it leaves, one
    /// that does not is disconnected. The nodes' messages other than performance notices are raised
    /// as ClientMessage, with this server as sender. Every access to NodeClients locks on the list.
    /// </summary>
    public class CentralServer : HostBase<NodeClient>
    {
        public string Name { get; } = "CentralHost";

        public CentralServer(IMessageSerializer serializer) : base(serializer)
        {
        }

        public CentralServer(string address, ushort port, IMessageSerializer serializer)
            : base(address, port, serializer)
        {
        }

        public ObservableList<NodeClient> NodeClients { get; } = new ObservableList<NodeClient>();

        protected override bool OnCreateClient(Server2ClientConnection connection, out NodeClient client)
        {
            client = null;
            var context = new Server2NodeContext(this, connection);
            if (!context.SyncInfo())
            {
                context.Dispose();
                return false;
            }

            client = new DefaultClient(context);
            client.MessageReceived += OnClientMessage;
            lock (NodeClients) NodeClients.Add(client);
            return true;
        }

        protected override void OnClientDisconnected(IntPtr connId)
        {
            NodeClient client;
            lock (NodeClients)
            {
                client = NodeClients.FirstOrDefault(c => c.ConnId == connId);
                if (client != null) NodeClients.Remove(client);
            }

            if (client != null)
            {
                client.MessageReceived -= OnClientMessage;
                client.Dispose();
            }
            base.OnClientDisconnected(connId);
        }

        /// <summary>
        /// Sends to every listed node while holding the lock. Always returns OK.
        /// </summary>
        public ActionResult BroadcastMessages(BroadcastMessage message)
        {
            lock (NodeClients)
            {
                foreach (var nodeClient in NodeClients)
                    nodeClient.SendMessage(message);
            }
            return ActionResult.OK;
        }

        public event EventHandler<ClientMessageEventArgs> ClientMessage;

        protected virtual void OnClientMessage(object sender, ClientMessageEventArgs e)
        {
            ClientMessage?.Invoke(this, e);
        }
    }
}
