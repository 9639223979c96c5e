/*
 * Internal data row holding an id, team group, lot number and creation time, without a sequence
 * number.
 */
using System;

namespace DaldeZo.Common.Model
{
    //历史扫描点数
    class TB_RunHistory
    {
        public string Id{ get; set; }
        public string TeamGroup{ get; set; }
        public string LotNumber{ get; set; }
        public DateTime CreationTime { get; set; }
    }
      
}
