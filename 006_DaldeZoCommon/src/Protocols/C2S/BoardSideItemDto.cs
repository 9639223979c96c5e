using System;
using DaldeZo.Common.Dto;

namespace DaldeZo.Common.Protocols.C2S
{
    /// <summary>
    /// 板面列表项: one board side in the central server's list.
    /// </summary>
    public class BoardSideItemDto
    {
        public string Id { get; set; }
        public int SequenceNO { get; set; }
        public BoardSide BoardSide { get; set; }
        public BoardSideStatus Status { get; set; }
        public int FlawCount { get; set; }
        public DateTime LastUpdateTime { get; set; }
    }
}
