/*
 * Wraps a GDI+ bitmap as an image source. GetBitmap creates a new Direct2D bitmap for the given
 * target on every call, and Dispose disposes the wrapped bitmap, so this object owns it; Size is
 * empty when the bitmap is null.
 */
using System;
using System.Drawing;
using SysaLix.EasyCanvas.Overlays;
using SharpDX.Direct2D1;
using Bitmap = SharpDX.Direct2D1.Bitmap;

namespace SysaLix.EasyCanvas
{
  public sealed class GDIImageSource : IDisposable, IImageSource
  {
    public Size Size => Bitmap?.Size ?? Size.Empty;

    /// <summary>
    /// GDI Bitmap 对象
    /// </summary>
    public System.Drawing.Bitmap Bitmap { get; }

    public GDIImageSource(System.Drawing.Bitmap bitmap)
    {
      Bitmap = bitmap;
    }

    public Bitmap GetBitmap(RenderTarget renderTarget)
    {
      return renderTarget.CreateBitmap(Bitmap);
    }

    public void Dispose()
    {
      Bitmap?.Dispose();
    }
  }
}
