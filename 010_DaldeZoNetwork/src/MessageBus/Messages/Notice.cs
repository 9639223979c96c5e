/*
 * Generic message wrapping one Data value with a send time, sender and text; each closed type,
 * such as Notice<GrabEventData>, is registered separately.
 */
using SysaLix.Briterio.Network;
using ProtoBuf;
using System;

namespace DaldeZo.Network.MessageBus.Messages
{
    [ProtoContract]
    public class Notice<T> : IMessage
    {
        public Notice()
        {

        }

        /// <summary>
        /// Sets only Data; DateTime, Sender and Message stay at their defaults.
        /// </summary>
        public Notice(T data)
        {
            Data = data;
        }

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
