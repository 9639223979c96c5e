using System;
using DaldeZo.Common.Protocols.C2S;

namespace DaldeZo.Common.Protocols
{
    /// <summary>
    /// 板列表项: one board (both sides) in the central server's list.
    /// </summary>
    public class BoardItemDto
    {
        public string Id { get; set; }
        public int SequenceNO { get; set; }
        public BoardSideStatus Status { get; set; }
        public int FlawCount { get; set; }
        public DateTime LastUpdateTime { get; set; }
    }
}
