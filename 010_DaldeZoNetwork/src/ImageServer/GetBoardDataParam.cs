/*
 * Request payload naming one board id, sent in Request<GetBoardDataParam> under number 20.
 */
using ProtoBuf;

namespace DaldeZo.Network.ImageServer
{
    [ProtoContract]
    public struct GetBoardDataParam
    {
        [ProtoMember(1)]
        public string Id { get; set; }
    }
}
