/*
 * Holds one grab event's id, board side, status and start, end and finished times as a
 * protobuf-serializable value.
 */
using ProtoBuf;
using System;

namespace DaldeZo.Common.Dto
{
    [ProtoContract]
    public struct GrabEventData
    {
        /// <summary>
        /// Tag numbers identify fields on the wire, so changing one breaks reading older data.
        /// </summary>
        [ProtoMember(1)]
        public string Id { get; set; }
        [ProtoMember(2)]
        public BoardSide BoardSide { get; set; }
        [ProtoMember(3)]
        public GrabStatus GrabStatus { get; set; }
        [ProtoMember(4)]
        public DateTime StartTime { get; set; }
        [ProtoMember(5)]
        public DateTime EndTime { get; set; }
        [ProtoMember(6)]
        public DateTime FinishedTime { get; set; }
    }
}
