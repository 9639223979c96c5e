/*
 * Session message naming a client node and its NodeType, sent by NodeClient in reply to a
 * CentralServerHello.
 */
using ProtoBuf;

namespace DaldeZo.Common.MessageBus.Messages
{
    [ProtoContract]
    public class NodeClientInfo : ISessionMessage
    {
        public NodeClientInfo()
        {
        }

        [ProtoMember(1)]
        public long PackId { get; set; }

        [ProtoMember(2)]
        public NodeType NodeType { get; set; }

        [ProtoMember(3)]
        public string ClientName { get; set; }
    }
}
