using ProtoBuf;
using System;

namespace DaldeZo.Network.Machine
{
    /// <summary>
    /// 报警信息
    /// </summary>
    [ProtoContract]
    public struct AlarmInfo
    {
        /// <summary>
        /// 等级(0警告 1错误)
        /// </summary>
        [ProtoMember(1)]
        public int Level { get; set; }

        /// <summary>
        /// 时间
        /// </summary>
        [ProtoMember(2)]
        public DateTime DateTime { get; set; }

        /// <summary>
        /// 报警内容
        /// </summary>
        [ProtoMember(3)]
        public string Content { get; set; }
    }
}
