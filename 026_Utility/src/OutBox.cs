/*
 * Mutable pair of a region and its rotation angle.
 */
using System.Drawing;

namespace Utility
{
    public struct OutBox
    {
        public Rectangle ROI { get; set; }
        public float Angle { get; set; }
    }
}
