/*
 * Session greeting holding a PackId and text. NodeClient answers it with a NodeClientInfo that
 * carries the same PackId.
 */
using ProtoBuf;

namespace DaldeZo.Common.MessageBus.Messages
{
    [ProtoContract]
    public class CentralServerHello : ISessionMessage
    {
        public CentralServerHello()
        {

        }

        public CentralServerHello(string message)
        {
            this.Message = message;
        }

        [ProtoMember(1)]
        public long PackId { get; set; }

        [ProtoMember(2)]
        public string Message { get; set; }
    }
}
