/*
 * Plain data row holding a string id, team group, lot number, creation time and an integer
 * sequence number.
 */
using System;

namespace DaldeZo.Common.Model
{
    //当前扫描点数
    public class TB_Lot
    {
        public string Id{ get; set; }
        public string TeamGroup{ get; set; }
        public string LotNumber{ get; set; }
        public DateTime CreationTime { get; set; }
        public int SequenceNumber { get; set; }
    }
}
