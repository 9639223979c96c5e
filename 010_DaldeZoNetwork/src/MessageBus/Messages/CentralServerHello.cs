/*
 * Session message that greets a node; ServerProxyClient answers it with a NodeClientInfo sent
 * under its SessionId.
 */
using ProtoBuf;
using SysaLix.Briterio.Network;

namespace DaldeZo.Network.MessageBus.Messages
{
    [ProtoContract]
    public class CentralServerHello : ISessionMessage
    {
        public CentralServerHello()
        {

        }

        /// <summary>
        /// Sets only Message; SessionId stays 0.
        /// </summary>
        public CentralServerHello(string message)
        {
            Message = message;
        }

        [ProtoMember(1)]
        public long SessionId { get; set; }

        [ProtoMember(2)]
        public string Message { get; set; }
    }
}
