/*
 * Holds one polygon's OpenCV points for CvFillPoly. new OpenCvPoly() sets an empty array, while
 * default(OpenCvPoly) leaves PolyPoints null.
 */
using OpenCvSharp;

namespace SysaLix.Imaging.OpenCvSharp
{
    using Point = global::OpenCvSharp.Point;

    public struct OpenCvPoly
    {
        public OpenCvPoly()
        {
            PolyPoints = new Point[]{};
        }

        public OpenCvPoly(Point[] polyPoints)
        {
            PolyPoints = polyPoints;
        }
        public Point[] PolyPoints { get; set; }
    }
}
