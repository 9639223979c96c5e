/*
 * Request payload with one board id, registered as Request<GetBoardDataUncPathParam> under number
 * 22.
 */
using ProtoBuf;

namespace DaldeZo.Network.ImageServer
{
    [ProtoContract]
    public struct GetBoardDataUncPathParam
    {
        [ProtoMember(1)]
        public string Id { get; set; }
    }
}
