using System;

namespace DaldeZo.Common.Model
{
    //程序当前状态
    public class TB_AppStatus
    {
        public string Id { get; set; }
        /// <summary>
        /// The lot the line is working on.
        /// </summary>
        public string LotId { get; set; }
        public DateTime UpdateTime { get; set; }
    }
}
