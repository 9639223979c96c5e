/*
 * Lot data returned in Response<CentralServerLotInfo>; the numbers 1 to 4 fix each property's
 * protobuf tag, so renumbering changes the wire format.
 */
using ProtoBuf;

namespace DaldeZo.Network.Central
{
    [ProtoContract]
    public struct CentralServerLotInfo
    {
        [ProtoMember(1)]
        public string LotId { get; set; }

        [ProtoMember(2)]
        public string LotNumber { get; set; }

        [ProtoMember(3)]
        public string Template { get; set; }

        [ProtoMember(4)]
        public int NextSerialNum { get; set; }
    }
}
