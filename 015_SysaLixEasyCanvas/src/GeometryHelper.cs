using System;
using System.Drawing;

namespace SysaLix.EasyCanvas
{
  public static class GeometryHelper
  {
    public static double GetDistance(PointF p1, PointF p2)
    {
      var dx = p2.X - p1.X;
      var dy = p2.Y - p1.Y;
      return Math.Sqrt(dx * dx + dy * dy);
    }

    /// <summary>
    /// The circle through three points; false when they lie on one line.
    /// </summary>
    public static bool GetCircle(PointF p1, PointF p2, PointF p3, out PointF center, out double radius)
    {
      double ax = p1.X, ay = p1.Y, bx = p2.X, by = p2.Y, cx = p3.X, cy = p3.Y;
      var d = 2 * (ax * (by - cy) + bx * (cy - ay) + cx * (ay - by));
      if (Math.Abs(d) < 1e-9)
      {
        center = PointF.Empty;
        radius = 0;
        return false;
      }

      var a2 = ax * ax + ay * ay;
      var b2 = bx * bx + by * by;
      var c2 = cx * cx + cy * cy;
      var ux = (a2 * (by - cy) + b2 * (cy - ay) + c2 * (ay - by)) / d;
      var uy = (a2 * (cx - bx) + b2 * (ax - cx) + c2 * (bx - ax)) / d;
      center = new PointF((float)ux, (float)uy);
      radius = Math.Sqrt((ax - ux) * (ax - ux) + (ay - uy) * (ay - uy));
      return true;
    }

    /// <summary>
    /// The vector (x, y) turned by angle degrees, clockwise on screen (y grows downwards).
    /// </summary>
    public static PointF RotateVector(float x, float y, float angle)
    {
      var rad = angle * Math.PI / 180;
      var cos = Math.Cos(rad);
      var sin = Math.Sin(rad);
      return new PointF((float)(x * cos - y * sin), (float)(x * sin + y * cos));
    }

    /// <summary>
    /// The signed angle in degrees that turns (x0, y0) onto (x1, y1), clockwise on screen positive.
    /// </summary>
    public static float Angle2D(float x0, float y0, float x1, float y1)
    {
      var cross = x0 * y1 - y0 * x1;
      var dot = x0 * x1 + y0 * y1;
      return (float)(Math.Atan2(cross, dot) * 180 / Math.PI);
    }
  }
}
