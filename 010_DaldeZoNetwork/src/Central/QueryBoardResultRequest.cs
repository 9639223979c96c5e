/*
 * Request payload carrying the id of one board whose result is queried, sent inside
 * Request<QueryBoardResultRequest> under number 19.
 */
using ProtoBuf;

namespace DaldeZo.Network.Central
{
    [ProtoContract]
    public struct QueryBoardResultRequest
    {
        /// <summary>
        /// 板查询的ID
        /// </summary>
        [ProtoMember(1)]
        public string BoardId { get; set; }
    }
}
