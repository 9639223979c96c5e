/*
 * Payload of Notice<GrabEventData> (number 8) reporting one grab for a board id, with side and
 * status as plain integers and start, end and finished times.
 */
using ProtoBuf;
using System;

namespace DaldeZo.Network.MessageBus.Messages
{
    [ProtoContract]
    public struct GrabEventData
    {
        [ProtoMember(1)]
        public string Id { get; set; }

        [ProtoMember(2)]
        public int BoardSide { get; set; }

        [ProtoMember(3)]
        public int GrabStatus { get; set; }

        [ProtoMember(4)]
        public DateTime StartTime { get; set; }

        [ProtoMember(5)]
        public DateTime EndTime { get; set; }

        [ProtoMember(6)]
        public DateTime FinishedTime { get; set; }
    }
}
