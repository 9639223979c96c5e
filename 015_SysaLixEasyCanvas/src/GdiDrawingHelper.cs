/*
 * Small System.Drawing extensions for centres, offsets and uniform scaling of points, sizes and
 * rectangles. Two helpers also lock a bitmap's pixels for an action or copy them out as packed
 * 32-bit rows.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace SysaLix.EasyCanvas
{
  public static class GdiDrawingHelper
  {
    public static PointF GetCenterF(this RectangleF rect)
    {
      return new PointF(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
    }

    /// <summary>
    /// Divides by 2f so odd sizes keep their half pixel: a Rectangle at X 0 with Width 5 gives
    /// centre X 2.5, not 2.
    /// </summary>
    public static PointF GetCenterF(this Rectangle rect)
    {
      return new PointF(rect.X + rect.Width / 2f, rect.Y + rect.Height / 2f);
    }

    public static PointF OffsetPoint(this PointF point, float x, float y)
    {
      return new PointF(point.X + x, point.Y + y);
    }

    public static PointF ScalePoint(this PointF point, float scale)
    {
      return new PointF(point.X * scale, point.Y * scale);
    }

    public static RectangleF ScaleF(this Rectangle rect, float scale)
    {
      return new RectangleF(rect.X * scale, rect.Y * scale, rect.Width * scale, rect.Height * scale);
    }

    public static SizeF Scale(this SizeF size, float scale)
    {
      return new SizeF(size.Width * scale, size.Height * scale);
    }

    public static RectangleF GetFullRect(this Bitmap bitmap)
    {
      return new RectangleF(0, 0, bitmap.Width, bitmap.Height);
    }

    /// <summary>
    /// Locks the whole bitmap in its own pixel format for the action.
    /// </summary>
    public static void LockBitsAction(this Bitmap bitmap, ImageLockMode mode, Action<BitmapData> action)
    {
      var data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), mode, bitmap.PixelFormat);
      // UnlockBits runs even when the action throws; the BitmapData is only valid inside the
      // action.
      try
      {
        action(data);
      }
      finally
      {
        bitmap.UnlockBits(data);
      }
    }

    public static void LockBitsAction(this Bitmap bitmap, Action<BitmapData> action)
    {
      bitmap.LockBitsAction(ImageLockMode.ReadOnly, action);
    }

    /// <summary>
    /// Writes the bitmap as 32-bit BGRA rows without padding (width * 4 bytes each) into cache.
    /// </summary>
    public static void ConvertTo32Bit(this Bitmap bitmap, IntPtr cache)
    {
      // Locking in Format32bppArgb converts other formats on the fly; cache must hold Width *
      // Height * 4 bytes.
      var data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly,
        PixelFormat.Format32bppArgb);
      try
      {
        var row = bitmap.Width * 4;
        var buffer = new byte[row];
        for (var y = 0; y < bitmap.Height; y++)
        {
          // Each source row is read at its Stride and written packed: width 3 gives 12-byte rows,
          // row y landing at cache + 12 * y.
          Marshal.Copy(data.Scan0 + data.Stride * y, buffer, 0, row);
          Marshal.Copy(buffer, 0, cache + row * y, row);
        }
      }
      finally
      {
        bitmap.UnlockBits(data);
      }
    }
  }
}
