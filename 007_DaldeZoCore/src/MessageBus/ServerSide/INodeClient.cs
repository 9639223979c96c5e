/*
 * Describes one connected message-bus node by name, IP address and node type. Messages can be sent
 * to the node, and messages left unhandled are raised through UnhandledMessageReceived.
 */
using System;
using DaldeZo.Common.MessageBus;
using DaldeZo.Common.MessageBus.Messages;
using DaldeZo.Network;

namespace DaldeZo.Core.MessageBus.ServerSide
{
    public interface INodeClient
    {
        string Name { get; }

        string NodeIpAddress { get; }

        NodeType NodeType { get; }

        void SendMessage(BroadcastMessage message);

        event EventHandler<IMessage> UnhandledMessageReceived;

        ClientPerformanceInfo PerformanceInfo { get; }

        NodeClientContext ClientContext { get; }
    }
}
