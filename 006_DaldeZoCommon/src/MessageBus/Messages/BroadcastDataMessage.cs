/*
 * Generic protobuf broadcast message carrying a typed Data payload in field 4, alongside
 * timestamp, sender and text in fields 1 to 3.
 */
using DaldeZo.Network;
using ProtoBuf;
using System;

namespace DaldeZo.Common.MessageBus.Messages
{
    [ProtoContract]
    public class BroadcastDataMessage<T> : IMessage
    {
        [ProtoMember(1)]
        public DateTime DateTime { get; set; }
        [ProtoMember(2)]
        public string Sender { get; set; }

        [ProtoMember(3)]
        public string Message { get; set; }

        [ProtoMember(4)]
        public T Data { get; set; }
    }
}
