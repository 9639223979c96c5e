/*
 * Draws a Direct2D bitmap at Location, scaled by the view port. Each Paint first checks whether
 * the bitmap was created by the current target's factory; if not, it copies it into a new bitmap
 * on that target (through ReloadImage when set), disposes the old one and keeps the copy.
 * DisplaySize and the centring offset are multiplied by the view scale before drawing.
 */
using System;
using System.Drawing;
using SharpDX.Direct2D1;
using Bitmap = SharpDX.Direct2D1.Bitmap;

namespace SysaLix.EasyCanvas
{
  public class ImagePainter : IPaint, IDisposable
  {
    #region ==== Properties ====

    public virtual float Opacity { get; set; } = 1.0f;

    public virtual PointF Location { get; set; }
    
    public delegate void ReloadImageDelegate(Bitmap src, Bitmap dst);

    public ReloadImageDelegate ReloadImage { get; set; }

    public virtual BasePointType BasePoint { get; set; } = BasePointType.Center;

    public virtual SizeF DisplaySize { get; set; }

    public virtual Bitmap ImageD2D { get; set; }

    public virtual InterpolationMode BitmapInterpolationMode { get; set; }
    #endregion

    public virtual void Paint(PaintContext e)
    {
      if (ImageD2D == null)
      {
        return;
      }

      /*
       * 更换 Direct2D 工厂后需 Copy 图像至新 Bitmap
       */
      if (ImageD2D.Factory.NativePointer != e.RenderTarget.Factory.NativePointer)
      {
        // The replacement has the same pixel size, truncated to whole pixels.
        var newBitmap = e.RenderTarget.CreateBitmap(new Size((int)ImageD2D.Size.Width, (int)ImageD2D.Size.Height));

        // 重载图片复制逻辑
        if (ReloadImage != null)
        {
          ReloadImage(ImageD2D, newBitmap);
        }
        else
        {
          newBitmap.CopyFromBitmap(ImageD2D);
        }

        ImageD2D?.Dispose();
        ImageD2D = newBitmap;
      }

      var point = Location.ScalePoint(e.ViewPort.Scale);
      if (BasePoint == BasePointType.Center)
      {
        // With a Center base point, DisplaySize 40×20 at scale 2 gives an offset of (-40,-20), so
        // the 80×40 drawn rectangle is centred on the scaled location.
        point = point.OffsetPoint(-DisplaySize.Width / 2.0f * e.ViewPort.Scale,
          -DisplaySize.Height / 2.0f * e.ViewPort.Scale);
      }

      e.TransformAction(point, render =>
      {
        DrawBitmap(e, ImageD2D);
      });
    }

    /// <summary>
    /// 绘制位图资源
    /// </summary>
    /// <param name="e">图层绘制上下文</param>
    /// <param name="bmp">位图资源</param>
    protected virtual void DrawBitmap(PaintContext e, Bitmap bmp)
    {
      var size = GetDrawImageSize(e);
      var rect = new RectangleF(0, 0, size.Width, size.Height);

      e.RenderTarget.DrawBitmap(bmp, rect.ToD2DRectF(), Opacity, BitmapInterpolationMode);
    }

    protected virtual SizeF GetDrawImageSize(PaintContext e)
    {
      return DisplaySize.Scale(e.ViewPort.Scale);
    }

    /// <summary>
    /// 获取绘制边界
    /// </summary>
    /// <returns></returns>
    public virtual RectangleF GetBounds()
    {
      // Bounds start at the origin with the unscaled DisplaySize, independent of Location and
      // BasePoint.
      return new RectangleF(
        0,
        0,
        DisplaySize.Width,
        DisplaySize.Height
      );
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      ImageD2D?.Dispose();
    }
  }
}
