/*
 * Converts System.Drawing geometry and color values to and from the SharpDX types that Direct2D
 * drawing uses. Most conversions copy fields one to one. Colors and edge-based rectangles are the
 * exceptions, because their values are rescaled or recomputed.
 */
using Color = System.Drawing.Color;
using Point = System.Drawing.Point;
using PointF = System.Drawing.PointF;
using RectF = System.Drawing.RectangleF;
using Size = System.Drawing.Size;

using SharpDX;

namespace SysaLix.EasyCanvas
{
    public static class ConvertExt
    {
        public static RectangleF ToD2DRectF(this RectF rectangleF)
        {
            // The SharpDX RectangleF constructor takes x, y, width and height, so the values carry
            // across unchanged.
            return new RectangleF(rectangleF.X, rectangleF.Y, rectangleF.Width, rectangleF.Height);
        }

        public static RectangleF ToD2DRectF(this System.Drawing.Rectangle rectangleF)
        {
            return new RectangleF(rectangleF.X, rectangleF.Y, rectangleF.Width, rectangleF.Height);
        }

        public static Size2F ToD2DSizeF(this System.Drawing.SizeF sizeF)
        {
            return new Size2F(sizeF.Width, sizeF.Height);
        }

        public static Size2 ToD2DSize2(this Size sizeF)
        {
            return new Size2(sizeF.Width, sizeF.Height);
        }

        public static Vector2 ToD2DPointF(this PointF pointF)
        {
            return new Vector2(pointF.X, pointF.Y);
        }

        public static Vector2 ToD2DPointF(this Point pointF)
        {
            return new Vector2(pointF.X, pointF.Y);
        }

        public static SharpDX.Color4 ToD2DColor(this Color color)
        {
            // Scales each 0-255 channel to 0-1, including alpha, e.g. R 255 becomes 1.0 and 128
            // becomes about 0.502.
            return new SharpDX.Color4(color.R / 255f, color.G / 255f, color.B / 255f, color.A / 255f);
        }
        public static PointF ToGdiPointF(this Vector2 point)
        {
            return new PointF(point.X, point.Y);
        }

        public static RectF ToGdiRectF(this SharpDX.Mathematics.Interop.RawRectangleF rect)
        {
            // RawRectangleF stores edges while RectangleF stores origin and size, e.g. Left 10 and
            // Right 50 give X 10 and Width 40.
            return new RectF(rect.Left, rect.Top, rect.Right - rect.Left, rect.Bottom - rect.Top);
        }
    }
}
