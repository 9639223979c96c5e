/*
 * Protobuf message for one board grab, holding id, start and end times, board side and grab status
 * as fields 1 to 5.
 */
using ProtoBuf;
using System;

namespace DaldeZo.Common.Dto
{
    [ProtoContract]
    public class GrabBoardData
    {
        [ProtoMember(1)]
        public string Id { get; set; }

        [ProtoMember(2)]
        public DateTime StartTime { get; set; }

        [ProtoMember(3)]
        public DateTime EndTime { get; set; }

        [ProtoMember(4)]
        public BoardSide BoardSide { get; set; }
        [ProtoMember(5)]
        public GrabStatus GrabStatus { get; set; }
    }
}
