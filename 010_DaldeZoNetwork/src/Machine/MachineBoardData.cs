using ProtoBuf;
using System;

namespace DaldeZo.Network.Machine
{
    /// <summary>
    /// Times stay at DateTime default until that stage happens. Canceled marks a board whose
    /// inspection was cancelled.
    /// </summary>
    [ProtoContract]
    public struct MachineBoardData
    {
        /// <summary>
        /// 板子的ID
        /// </summary>
        [ProtoMember(1)]
        public string Id { get; set; }

        /// <summary>
        /// 流水号
        /// </summary>
        [ProtoMember(2)]
        public int SequenceNumber { get; set; }

        /// <summary>
        /// 批次 Id
        /// </summary>
        [ProtoMember(3)]
        public string LotId { get; set; }

        /// <summary>
        /// 批次号
        /// </summary>
        [ProtoMember(4)]
        public string LotNumber { get; set; }

        /// <summary>
        /// 进板时间
        /// </summary>
        [ProtoMember(5)]
        public DateTime EntryTime { get; set; }

        /// <summary>
        /// 扫描开始时间
        /// </summary>
        [ProtoMember(6)]
        public DateTime TriggerStartTime { get; set; }

        /// <summary>
        /// 扫描结束时间
        /// </summary>
        [ProtoMember(7)]
        public DateTime TriggerEndTime { get; set; }

        /// <summary>
        /// 出板时间
        /// </summary>
        [ProtoMember(8)]
        public DateTime LeaveTime { get; set; }

        /// <summary>
        /// 标记框内内容
        /// </summary>
        [ProtoMember(9)]
        public string MarkingContent { get; set; }

        /// <summary>
        /// 板子厚度
        /// </summary>
        [ProtoMember(10)]
        public float Thickness { get; set; }

        /// <summary>
        /// 是否被取消检测
        /// </summary>
        [ProtoMember(11)]
        public bool Canceled { get; set; }

        /// <summary>
        /// 记录的更新时间
        /// </summary>
        [ProtoMember(12)]
        public DateTime UpdateTime { get; set; }
    }
}
