using System.Drawing;

namespace SysaLix.Briterio.Vision
{
    /// <summary>
    /// A rectangle turned about its centre: centre, width and height, and the angle in degrees.
    /// </summary>
    public struct RotatedRectData
    {
        public PointF Center { get; set; }
        public SizeF Size { get; set; }
        public float Angle { get; set; }
    }
}
