using ProtoBuf;
using System;

namespace DaldeZo.Common.Dto
{
    /// <summary>
    /// A struct, so it is copied whenever it is passed or assigned. The protobuf tags 1 to 5 are
    /// the contract.
    /// </summary>
    [ProtoContract]
    public struct EndGrabEventData
    {
        /// <summary>
        /// 唯一 ID
        /// </summary>
        [ProtoMember(1)]
        public string Id { get; set; }
        /// <summary>
        /// 板面
        /// </summary>
        [ProtoMember(2)]
        public BoardSide BoardSide { get; set; }

        /// <summary>
        /// 采集开始时间
        /// </summary>
        [ProtoMember(3)]
        public DateTime StartTime { get; set; }

        /// <summary>
        /// 采集结束时间
        /// </summary>
        [ProtoMember(4)]
        public DateTime EndTime { get; set; }

        /// <summary>
        /// 采集到的帧数量
        /// </summary>
        [ProtoMember(5)]
        public long FrameIndex { get; set; }
    }
}
