/*
 * Protobuf-net contract that the serializer registers as the payload of
 * Response<CentralServerBoardResult>, under number 13.
 */
using ProtoBuf;

namespace DaldeZo.Network.Central
{
    [ProtoContract]
    public struct CentralServerBoardResult
    {
        [ProtoMember(1)]
        public bool IsFinished { get; set; }

        [ProtoMember(2)]
        public bool HasError { get; set; }

        [ProtoMember(3)]
        public int FlawCount { get; set; }
    }
}
