/*
 * Draws circles, polylines, rectangles and filled polygons directly onto an image. Each method
 * wraps the image as a Mat over its own memory and lets OpenCV draw there, so nothing is copied
 * back and the caller's image changes in place.
 */
using System.Collections.Generic;
using OpenCvSharp;

namespace SysaLix.Imaging.OpenCvSharp
{
    using Point = global::OpenCvSharp.Point;

    public static class CvDrawing
    {
        public static void CvDrawCircle(this IBitmapData bitmapData, int centerX, int centerY, int radius,
            Scalar color, int thickness = 1)
        {
            using var mat = bitmapData.AsMat();
            mat.Circle(centerX, centerY, radius, color, thickness);
        }

        public static void CvDrawCircle(this IBitmapData bitmapData, System.Drawing.Point center, int radius,
            Scalar color, int thickness = 1)
        {
            using var mat = bitmapData.AsMat();
            mat.Circle(center.X, center.Y, radius, color, thickness);
        }

        public static void CvDrawPoly(this IBitmapData bitmapData, IEnumerable<IEnumerable<global::OpenCvSharp.Point>> points,
            bool isClosed, Scalar color, int thickness = 1)
        {
            using var mat = bitmapData.AsMat();
            mat.Polylines(points, isClosed, color, thickness, lineType: LineTypes.Link8);
        }

        public static void CvDrawRectangle(this IBitmapData bitmapData,System.Drawing.Rectangle rect, Scalar color,int thickness=1)
        {
            using var mat = bitmapData.AsMat();
            var pt1=new global::OpenCvSharp.Point(rect.X,rect.Y);
            // Right and Bottom are X + Width and Y + Height. So a 5 by 5 rectangle at (10, 10) is
            // passed as corners (10, 10) and (15, 15).
            var pt2 = new global::OpenCvSharp.Point(rect.Right, rect.Bottom);
            Cv2.Rectangle(mat,pt1,pt2,color,thickness);
        }

        public static void CvFillPoly(this IBitmapData src, Scalar color, OpenCvPoly[] maskPolyPoints)
        {
            using var mat = src.AsMat();
            // Each polygon's point array is gathered into the jagged array that Cv2.FillPoly
            // takes.
            var ps = new Point[maskPolyPoints.Length][];
            for (var i = 0; i < ps.Length; i++)
            {
                ps[i] = maskPolyPoints[i].PolyPoints;
            }

            Cv2.FillPoly(mat, ps, color);
        }
    }
}
