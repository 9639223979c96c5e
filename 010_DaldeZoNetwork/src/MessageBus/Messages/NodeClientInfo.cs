/*
 * Reply a node sends to identify itself after a CentralServerHello. ServerProxyClient fills
 * ClientName from its NodeName, MachineName from Environment.MachineName and NodeType from its
 * last Connect call; it leaves SessionId unset in this object and passes the hello's id to Reply
 * as a separate argument.
 */
using SysaLix.Briterio.Network;
using ProtoBuf;

namespace DaldeZo.Network.MessageBus.Messages
{
    /// <summary>
    ///     客户端相关信息
    /// </summary>
    [ProtoContract]
    public class NodeClientInfo : IReplyMessage
    {
        public NodeClientInfo()
        {
        }

        /// <summary>
        ///     回话ID
        /// </summary>
        [ProtoMember(1)]
        public long SessionId { get; set; }

        /// <summary>
        ///     设备类型
        /// </summary>
        [ProtoMember(2)]
        public NodeType NodeType { get; set; }

        /// <summary>
        ///     客户端程序类型
        /// </summary>
        [ProtoMember(3)]
        public string ClientName { get; set; }

        /// <summary>
        ///     客户端所在机器名
        /// </summary>
        [ProtoMember(4)]
        public string MachineName { get; set; }
    }
}
