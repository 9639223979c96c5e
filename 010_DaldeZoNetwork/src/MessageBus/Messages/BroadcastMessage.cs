using ProtoBuf;
using System;
using SysaLix.Briterio.Network;

namespace DaldeZo.Network.MessageBus.Messages
{
    /// <summary>
    ///     广播消息
    /// </summary>
    [ProtoContract]
    public class BroadcastMessage : IMessage
    {
        #region Public Properties
        /// <summary>
        ///     消息发送时间
        /// </summary>
        [ProtoMember(1)] public DateTime DateTime { get; set; }

        /// <summary>
        ///     发送者姓名
        /// </summary>
        [ProtoMember(2)] public string Sender { get; set; }

        /// <summary>
        ///     具体消息内容
        /// </summary>
        [ProtoMember(3)] public string Message { get; set; }

        /// <summary>
        ///     消息携带的数据
        /// </summary>
        [ProtoMember(4)] public byte[] Payload { get; set; }
        #endregion
    }
}
