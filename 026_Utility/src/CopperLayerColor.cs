using System;

namespace Utility
{
    /// <summary>
    /// 铜层颜色：分层时三个通道的目标值（V1..V3，按 DIB 字节顺序 B、G、R）及各自的误差范围（Err1..Err3）。
    /// Only one V set means a single-channel threshold (see Tools.getLayerFromDIB).
    /// </summary>
    public struct CopperLayerColor : IComparable<CopperLayerColor>, IComparable
    {
        public byte ID;
        public byte V1;
        public byte V2;
        public byte V3;
        public byte Err1;
        public byte Err2;
        public byte Err3;

        /// <summary>
        /// Identifies the colour (values and tolerances, not ID), e.g. as the key of an extracted layer.
        /// </summary>
        public long GetId() =>
            ((long)V1 << 40) | ((long)V2 << 32) | ((long)V3 << 24) | ((long)Err1 << 16) | ((long)Err2 << 8) | Err3;

        public int CompareTo(CopperLayerColor other) => GetId().CompareTo(other.GetId());

        public int CompareTo(object obj) => obj is CopperLayerColor other ? CompareTo(other) : 1;

        public override string ToString() => $"{V1},{V2},{V3} ±{Err1},{Err2},{Err3}";
    }
}
