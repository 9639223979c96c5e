using System;
using System.Collections.Generic;

namespace DaldeZo.Common.Protocols.C2S
{
    /// <summary>
    /// 板面列表: the board sides of a lot, all of them or those changed since a time.
    /// </summary>
    public class BoardListData
    {
        public string LotId { get; set; }
        public string LotNumber { get; set; }
        /// <summary>
        /// The folder that holds each board side's results, in a sub-folder named by its id.
        /// </summary>
        public string ResultPath { get; set; }
        /// <summary>
        /// The latest change among the items; the next request asks for changes after it.
        /// </summary>
        public DateTime LastUpdateTime { get; set; }
        public List<BoardSideItemDto> Items { get; set; } = new List<BoardSideItemDto>();
    }
}
