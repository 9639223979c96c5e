/*
 * Request payload giving a Begin and End time range for a board query, registered as
 * Request<QueryBoardParam> under number 21.
 */
using ProtoBuf;
using System;

namespace DaldeZo.Network.ImageServer
{
    [ProtoContract]
    public struct QueryBoardParam
    {
        [ProtoMember(1)]
        public DateTime Begin { get; set; }

        [ProtoMember(2)]
        public DateTime End { get; set; }
    }
}
