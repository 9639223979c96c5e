/*
 * Lets callers draw a bitmap with either the canvas's interpolation enum or Direct2D's
 * InterpolationMode, converting each to the BitmapInterpolationMode that RenderTarget.DrawBitmap
 * accepts.
 */
using SysaLix.EasyCanvas.D2DExtensions;
using SharpDX.Direct2D1;
using SharpDX.Mathematics.Interop;
using Bitmap = SharpDX.Direct2D1.Bitmap;

namespace SysaLix.EasyCanvas
{
  /// <summary>
  /// DrawBitmap with the canvas's own interpolation mode or a Direct2D InterpolationMode.
  /// </summary>
  public static class DrawBitmapExt
  {
    /// <summary>
    /// NearestNeighbor maps to itself; every other value becomes Linear.
    /// </summary>
    public static void DrawBitmap(this RenderTarget renderTarget, Bitmap bitmap, RawRectangleF destinationRectangle,
      float opacity, BitmapInterpolationMode interpolationMode)
    {
      renderTarget.DrawBitmap(bitmap, destinationRectangle, opacity, interpolationMode.ToD2D());
    }

    /// <summary>
    /// Any mode other than NearestNeighbor is drawn as Linear.
    /// </summary>
    public static void DrawBitmap(this RenderTarget renderTarget, Bitmap bitmap, RawRectangleF destinationRectangle,
      float opacity, InterpolationMode interpolationMode)
    {
      renderTarget.DrawBitmap(bitmap, destinationRectangle, opacity, interpolationMode.ToBitmapInterpolationMode());
    }
  }
}
