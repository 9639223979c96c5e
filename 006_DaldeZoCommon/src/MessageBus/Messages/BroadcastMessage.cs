/*
 * Protobuf broadcast message with timestamp, sender, text and a raw byte payload. NodeClient
 * raises its BroadcastMessage event when one arrives.
 */
using DaldeZo.Network;
using ProtoBuf;
using System;

namespace DaldeZo.Common.MessageBus.Messages
{
    [ProtoContract]
    public class BroadcastMessage : IMessage
    {
        [ProtoMember(1)]
        public DateTime DateTime { get; set; }
        [ProtoMember(2)]
        public string Sender { get; set; }

        [ProtoMember(3)]
        public string Message { get; set; }

        [ProtoMember(4)]
        public byte[] Payload { get; set; }
    }
}
