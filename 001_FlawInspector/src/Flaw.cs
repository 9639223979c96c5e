/*
 * Holds one inspection result: positions in several coordinate spaces, the flaw type, a scaled
 * value, the BelongTo index and ignore bookkeeping.
 */
using System;

namespace FlawInspector
{
    public struct Flaw
    {
        /// <summary>
        /// Algorithm.Inspect fills only the block CAD, flaw, type, value and BelongTo members; the
        /// global, sample and ignore members keep their defaults there.
        /// </summary>
        public float BlockCadX { get; set; }
        public float BlockCadY { get; set; }
        public float GlobalCadX { get; set; }
        public float GlobalCadY { get; set; }
        public float FlawX { get; set; }
        public float FlawY { get; set; }
        public float SampleX { get; set; }
        public float SampleY { get; set; }
        public float GlobalX { get; set; }
        public float GlobalY { get; set; }
        public DaldeZo.Common.Dto.FlawType Type { get; set; }
        public float FlawValue { get; set; }
        public int BelongTo { get; set; }
        public bool Ignore { get; set; }
        public string IgnoreReason { get; set; }
        public string Tag { get; set; }
    }
}
