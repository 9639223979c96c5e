/*
 * Displays a pixel image as a Direct2D bitmap that is placed in real coordinates and scaled with
 * the view. LoadImage creates a bitmap of the image's size, or reuses one that matches, and copies
 * the pixels in. The UpdateImage overloads copy the whole image or one rectangle into that
 * existing bitmap and require matching sizes. Paint first replaces a bitmap that belongs to
 * another factory, then draws into DisplayRange with nearest-neighbor sampling so single pixels
 * stay sharp when zoomed. Dispose releases the bitmap.
 */
using System;
using System.Drawing;
using SysaLix.EasyCanvas.D2DExtensions;
using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.Mathematics.Interop;
using Bitmap = SharpDX.Direct2D1.Bitmap;
using Rectangle = System.Drawing.Rectangle;
using RectangleF = System.Drawing.RectangleF;

namespace SysaLix.EasyCanvas.Overlays
{
    public class ImageDisplay : IPaint, IDisposable
    {
        private Bitmap _image2D;

        public float Opacity { get; set; } = 1F;
        public bool Visible { get; set; } = true;


        public RectangleF DisplayRange { get; set; }

        public void Paint(PaintContext e)
        {
            // Nothing is drawn before LoadImage, after disposal, or while hidden.
            if (_image2D == null || _image2D.IsDisposed || !Visible) return;
            // 判断Image是否与当前的RenderTarget兼容
            if (_image2D.Factory.NativePointer != e.Factory.NativePointer)
            {
                // A Direct2D bitmap is bound to the factory that created it, so a new one of the
                // same size is made; only the size carries over, and no pixels are copied here.
                var imageSize = _image2D.Size;
                _image2D.Dispose();
                _image2D = e.RenderTarget.CreateBitmap(new Size((int)imageSize.Width, (int)imageSize.Height));
            }

            // DisplayRange is scaled by hand and then placed with OriginTransform: at Scale 4, a
            // range of (0, 0, 100, 50) becomes (0, 0, 400, 200) before that transform applies.
            e.TransformAction(TransformType.None, render =>
            {
                var transform = e.ViewPort.OriginTransform;
                e.RenderTarget.Transform = transform;
                var scale = e.ViewPort.Scale;
                var rectF = new RectangleF(
                    DisplayRange.X * scale,
                    DisplayRange.Y * scale,
                    DisplayRange.Width * scale,
                    DisplayRange.Height * scale
                );
                DrawBitmap(e, _image2D, rectF.ToD2DRectF());
            });
        }

        protected virtual void DrawBitmap(PaintContext e, Bitmap bitmap, SharpDX.RectangleF rect)
        {
            e.RenderTarget.DrawBitmap(bitmap, rect, Opacity, BitmapInterpolationMode.NearestNeighbor);
        }

        public void LoadImage(RenderTarget target, IImageDataSource image)
        {
            // The bitmap is kept when its size matches, so reloading an image of the same size
            // only copies pixels.
            if (_image2D == null || _image2D.IsDisposed || _image2D.Size != new Size2F(image.Width, image.Height))
            {
                _image2D?.Dispose();
                _image2D = target.CreateBitmap(new Size(image.Width, image.Height));
            }

            // An empty DisplayRange defaults to the image at the real origin with one unit per
            // pixel; a range that is already set is kept across loads.
            if (DisplayRange == RectangleF.Empty) DisplayRange = new RectangleF(0, 0, image.Width, image.Height);
            this.UpdateImage(image);
        }

        public void UpdateImage(IImageDataSource image)
        {
            // Both overloads require a prior LoadImage and the same width and height; a different
            // size throws instead of resizing the bitmap.
            if (this._image2D?.Size == null) throw new InvalidOperationException("No D2D Image");
            if (image.Width != (int)this._image2D.Size.Width || image.Height != (int)this._image2D.Size.Height)
                throw new InvalidOperationException("Different Image Size");

            this._image2D?.CopyFromMemory(image.Scan0, image.Stride);
        }

        public void UpdateImage(IImageDataSource image, Rectangle rect)
        {
            if (this._image2D?.Size == null) throw new InvalidOperationException("No D2D Image");
            if (image.Width != (int)this._image2D.Size.Width || image.Height != (int)this._image2D.Size.Height)
                throw new InvalidOperationException("Different Image Size");

            // Only the sub-image is copied, into the same rectangle of the bitmap; an empty
            // sub-image is skipped.
            var dataSource = image.GetSub(rect.X, rect.Y, rect.Width, rect.Height);
            if (dataSource.IsEmpty) return;

            this._image2D?.CopyFromMemory(dataSource.Scan0, dataSource.Stride,
                new RawRectangle(rect.Left, rect.Top, rect.Right, rect.Bottom));
        }

        #region Implementation of IDisposable

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            this._image2D?.Dispose();
        }

        #endregion
    }
}
