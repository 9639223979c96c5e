/*
 * Holds one drill hole as a byte-packed sequential struct: its layer type, integer centre
 * coordinates and radius.
 */
using System.Runtime.InteropServices;

namespace DaldeZo.Core
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DrillData
    {
        public OdbLayerType HoleType;
        public int CenterX;
        public int CenterY;
        public int Radius;
    }
}
