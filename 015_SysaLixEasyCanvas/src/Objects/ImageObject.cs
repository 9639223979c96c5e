/*
 * Three image shapes built on the rectangle shape. Each draws a Direct2D bitmap stretched over the
 * rectangle centred on the local origin, using Opacity and nearest-neighbour sampling, and then
 * calls the base painting. ImageObject owns a GDI+ bitmap and builds its Direct2D copy on paint,
 * again whenever the render target's factory differs. ImageObject2 gets its Direct2D bitmap from a
 * WICImageSource and hands it back through Detach when the source changes. ImageObject3 holds only
 * a Direct2D bitmap, filled from raw pixel memory by LoadImage and UpdateImage. With the
 * keep-ratio flag set, setting Width or Height recomputes the other one from the image's
 * proportions.
 */
using SysaLix.EasyCanvas.Render;
using SharpDX;
using SharpDX.Direct2D1;
using System;
using System.Drawing;
using Bitmap = SharpDX.Direct2D1.Bitmap;

namespace SysaLix.EasyCanvas.Objects
{
    /// <summary>
    /// 图像控件_填充
    /// </summary>
    public class ImageObject : RectObject
    {
        /// <summary>
        /// 透明度 0~1
        /// </summary>
        public virtual float Opacity { get; set; } = 1f;

        /// <summary>
        /// 图像
        /// </summary>
        public virtual Bitmap ImageD2D { get; set; }

        /// <summary>
        /// 保持比例
        /// </summary>
        public virtual bool KeepAspectRatio { get; set; }

        /// <inheritdoc/>
        public override float Width
        {
            get => base.Width; set
            {
                base.Width = value;
                if (KeepAspectRatio && Image != null)
                {
                    // Setting base.Height directly avoids running this class's Height setter,
                    // which would set Width again. For example, a 400x200 image with Width 100
                    // gives ratio 2, so Height becomes 50.
                    base.Height = Width / ((float)Image.Width / (float)Image.Height);
                }
            }
        }
        /// <inheritdoc/>
        public override float Height
        {
            get => base.Height;
            set
            {
                base.Height = value;
                if (KeepAspectRatio && Image != null)
                {
                    // For example, a 400x200 image with Height 50 gives 50 / 0.5, so Width becomes
                    // 100.
                    base.Width = Height / ((float)Image.Height / (float)Image.Width);
                }
            }
        }
        /// <summary>
        /// X像素缩放率
        /// </summary>
        public float ScaleX
        {
            get
            {
                // Gives the displayed width per image pixel: Width 100 over a 400-pixel image
                // gives 0.25. The result is 0 when there is no image.
                if (Image != null)
                    return Width / Image.Width;
                return 0;
            }
        }
        /// <summary>
        /// Y轴像素缩放率
        /// </summary>
        public float ScaleY
        {

            get
            {
                if (Image != null)
                    return Height / Image.Height;
                return 0;
            }
        }
        private System.Drawing.Bitmap _image;
        /// <summary>
        /// 处理的图像
        /// </summary>
        public virtual System.Drawing.Bitmap Image
        {
            get => _image;
            set
            {
                // The object owns the assigned bitmap: the previous one is disposed, so callers
                // must not keep using it. Assigning the same instance keeps it.
                if (!ReferenceEquals(_image, value)) _image?.Dispose();
                // After the new bitmap is stored, the Direct2D copy is dropped so the next paint
                // rebuilds it from this bitmap.
                _image = value;
                ImageD2D?.Dispose();
                ImageD2D = null;

            }
        }
        /// <summary>
        /// 图像的偏移矩形
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        protected virtual SharpDX.Mathematics.Interop.RawRectangleF GetImageRect(PaintContext e)
        {
            // The left and top edges sit at minus half the drawn size, so the image is centred on
            // the local origin like the shape outline.
            return new SharpDX.RectangleF((-GetDrawWidth(e.ViewPort.Scale) / 2), (-GetDrawHeight(e.ViewPort.Scale) / 2), GetDrawWidth(e.ViewPort.Scale), GetDrawHeight(e.ViewPort.Scale));
        }
        /// <summary>
        /// 绘制图像
        /// </summary>
        /// <param name="e"></param>
        protected virtual void PaintImage(PaintContext e)
        {
            // The factory check compares native pointers, so a render target created by a new
            // factory after a rebind gets a fresh bitmap. A bitmap made by the old factory cannot
            // be drawn there.
            if (ImageD2D != null || Image != null)
            {
                //绘图工厂变化时重新创建
                if (ImageD2D == null || ImageD2D.Factory.NativePointer != e.RenderTarget.Factory.NativePointer)
                {
                    ImageD2D?.Dispose();
                    // Built from the current GDI+ bitmap through the target.
                    ImageD2D = e.RenderTarget.CreateBitmap(Image);

                }
                DrawBitmap(e, ImageD2D);
            }
        }

        /// <summary>
        /// 绘制到D2D
        /// </summary>
        /// <param name="e"></param>
        /// <param name="bmp"></param>
        protected virtual void DrawBitmap(PaintContext e, Bitmap bmp)
        {
            var rect = GetImageRect(e);
            // Nearest-neighbour sampling keeps each source pixel as a sharp block when zoomed in.
            e.RenderTarget.DrawBitmap(bmp, rect, Opacity, BitmapInterpolationMode.NearestNeighbor);
        }

        /// <inheritdoc/>
        public override void PaintNormal(PaintContext e)
        {
            if (Image != null || ImageD2D != null)
            {
                PaintImage(e);
            }
            // The base painting comes after the image, so whatever it draws lies on top of the
            // image.
            base.PaintNormal(e);
        }
        /// <summary>
        /// 重新加载图像
        /// </summary>
        public void ReloadImage()
        {
            // Only the Direct2D copy is dropped; the next paint rebuilds it from Image, for
            // example after its pixels change.
            ImageD2D?.Dispose();
            ImageD2D = null;
        }
        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            // Both the Direct2D copy and the owned GDI+ bitmap are released with the object.
            base.Dispose(disposing);
            ImageD2D?.Dispose();
            _image?.Dispose();
        }
    }
    /// <summary>
    /// 图像控件_填充
    /// </summary>
    public class ImageObject2 : RectObject
    {
        /// <summary>
        /// 透明度 0~1
        /// </summary>
        public float Opacity { get; set; } = 1f;

        /// <summary>
        /// 本次处理的图像，如果处理前后图像大小相同建议复用，或者释放绑定图像前再释放绘图对象
        /// </summary>
        public virtual Bitmap ImageD2D { get; protected set; }

        /// <summary>
        /// 保持比例
        /// </summary>
        public bool KeepRatio { get; set; }

        /// <inheritdoc/>
        public override float Width
        {
            get => base.Width; set
            {
                base.Width = value;
                // Here the ratio comes from the WIC source's size, checked through _image.
                if (KeepRatio && _image != null)
                {
                    base.Height = Width / ((float)Image.Size.Width / (float)Image.Size.Height);
                }
            }
        }
        /// <inheritdoc/>
        public override float Height
        {
            get => base.Height; set
            {
                base.Height = value;
                if (KeepRatio && _image != null)
                {
                    base.Width = Height / ((float)Image.Size.Height / (float)Image.Size.Width);
                }
            }
        }
        /// <summary>
        /// X像素缩放率
        /// </summary>
        public float ScaleX
        {
            get
            {
                if (_image != null)
                    return Width / _image.Size.Width;
                return 0;
            }
        }
        /// <summary>
        /// Y轴像素缩放率
        /// </summary>
        public float ScaleY
        {

            get
            {
                if (_image != null)
                    return Height / _image.Size.Height;
                return 0;
            }
        }
        /// <summary>
        /// The source that supplies and takes back the Direct2D bitmap; this object does not
        /// dispose it.
        /// </summary>
        private WICImageSource _image;
        /// <summary>
        /// 处理的图像
        /// </summary>
        public WICImageSource Image
        {
            get => _image;
            set
            {
                // Assigning the same source returns early and keeps the current Direct2D bitmap.
                if (object.Equals(_image, value)) return;
                // Detach must run before _image is replaced, because afterwards the old source is
                // no longer reachable to take back its bitmap.
                _image?.Detach(ImageD2D);
                ImageD2D = null;
                _image = value;

            }
        }
        /// <summary>
        /// 图像的偏移矩形
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        protected virtual SharpDX.Mathematics.Interop.RawRectangleF GetImageRect(PaintContext e)
        {
            return new SharpDX.RectangleF((-GetDrawWidth(e.ViewPort.Scale) / 2), (-GetDrawHeight(e.ViewPort.Scale) / 2), GetDrawWidth(e.ViewPort.Scale), GetDrawHeight(e.ViewPort.Scale));
        }
        /// <summary>
        /// 绘制图像
        /// </summary>
        /// <param name="e"></param>
        protected virtual void PaintImage(PaintContext e)
        {
            // No source means nothing is drawn here, though the base painting still runs.
            if (_image == null)
            {
                return;
            }
            //绘图工厂变化时重新获取
            if (ImageD2D == null || ImageD2D.Factory.NativePointer != e.RenderTarget.Factory.NativePointer)
            {
                // The bitmap is requested again from the source for the new target; the previous
                // one is not disposed here.
                ImageD2D = _image.GetBitmap(e.RenderTarget);
            }

            DrawBitmap(e, ImageD2D);
        }
        /// <summary>
        /// 绘制到D2D
        /// </summary>
        /// <param name="e"></param>
        /// <param name="bmp"></param>
        protected virtual void DrawBitmap(PaintContext e, Bitmap bmp)
        {
            e.RenderTarget.DrawBitmap(bmp, GetImageRect(e), Opacity, BitmapInterpolationMode.NearestNeighbor);
        }


        /// <inheritdoc/>
        public override void PaintNormal(PaintContext e)
        {
            if (Image != null || ImageD2D != null)
            {
                PaintImage(e);              
            }
            base.PaintNormal(e);
        }

    }


    /// <summary>
    /// 图像控件_填充
    /// </summary>
    public class ImageObject3 : RectObject
    {
        /// <summary>
        /// 透明度 0~1
        /// </summary>
        public virtual float Opacity { get; set; } = 1f;

        /// <summary>
        /// 本次处理的图像
        /// </summary>
        public virtual Bitmap ImageD2D { get; set; }
        /// <summary>
        /// Backing field for KeepRatio, which the Width and Height setters read.
        /// </summary>
        bool _keepRatio;
        /// <summary>
        /// 保持比例
        /// </summary>
        public bool KeepRatio { get => _keepRatio; set => _keepRatio = value; }

        /// <inheritdoc/>
        public override float Width
        {
            get => base.Width; set
            {
                base.Width = value;
                if (_keepRatio && ImageD2D != null)
                {
                    // Here the ratio comes from the Direct2D bitmap's float size. For example, a
                    // 640x480 bitmap with Width 320 gives Height 240.
                    base.Height = Width / (ImageD2D.Size.Width / ImageD2D.Size.Height);
                }
            }
        }
        /// <inheritdoc/>
        public override float Height
        {
            get => base.Height; set
            {
                base.Height = value;
                if (_keepRatio && ImageD2D != null)
                {
                    base.Width = Height / (ImageD2D.Size.Height / ImageD2D.Size.Width);
                }
            }
        }
        /// <summary>
        /// X像素缩放率
        /// </summary>
        public float ScaleX
        {
            get
            {
                // Gives the displayed size per bitmap pixel, or 0 when there is no bitmap.
                if (ImageD2D != null)
                    return Width / ImageD2D.Size.Width;
                return 0;
            }
        }
        /// <summary>
        /// Y轴像素缩放率
        /// </summary>
        public float ScaleY
        {

            get
            {
                if (ImageD2D != null)
                    return Height / ImageD2D.Size.Height;
                return 0;
            }
        }

        /// <summary>
        /// 图像的偏移矩形
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        protected virtual SharpDX.Mathematics.Interop.RawRectangleF GetImageRect(PaintContext e)
        {
            return new SharpDX.RectangleF((-GetDrawWidth(e.ViewPort.Scale) / 2), (-GetDrawHeight(e.ViewPort.Scale) / 2), GetDrawWidth(e.ViewPort.Scale), GetDrawHeight(e.ViewPort.Scale));
        }
        /// <summary>
        /// 绘制图像
        /// </summary>
        /// <param name="e"></param>
        protected virtual void PaintImage(PaintContext e)
        {
            DrawBitmap(e, ImageD2D);
        }
        /// <summary>
        /// 绘制到D2D
        /// </summary>
        /// <param name="e"></param>
        /// <param name="bmp"></param>
        protected virtual void DrawBitmap(PaintContext e, Bitmap bmp)
        {
            e.RenderTarget.DrawBitmap(bmp, GetImageRect(e), Opacity, BitmapInterpolationMode.NearestNeighbor);
        }


        /// <inheritdoc/>
        public override void PaintNormal(PaintContext e)
        {
            // This returns before base.PaintNormal, so without a bitmap from the current factory
            // neither the image nor the base drawing appears.
            if (ImageD2D == null || ImageD2D.Factory.NativePointer != e.RenderTarget.Factory.NativePointer) return;
            PaintImage(e);

            base.PaintNormal(e);

        }
      
        /// <summary>
        /// 从BitmapImage读取
        /// </summary>
        /// <param name="target"></param>
        /// <param name="image"></param>
        public void LoadImage(RenderTarget target, Overlays.IImageDataSource image)
        {
            // The existing bitmap is reused when the size matches, and a new one is made only when
            // the size changes.
            if(ImageD2D==null||ImageD2D.Size != new Size2F(image.Width, image.Height))
            {
                ImageD2D?.Dispose();
                ImageD2D = target.CreateBitmap(new Size(image.Width, image.Height));
            }
            UpdateImage(image);
        }

        /// <summary>
        /// 目标图像防止间接导致的内存泄漏
        /// </summary>
        /// <param name="image"></param>
        public void UpdateImage(Overlays.IImageDataSource image)
        {
            // This is true only when ImageD2D is null.
            if (ImageD2D?.Size == null)
                throw new InvalidOperationException("No D2D Image");
            // The sizes must match exactly, because CopyFromMemory fills the whole bitmap from
            // Scan0 row by row using Stride.
            if (image.Width != (int)ImageD2D.Size.Width
           || image.Height != (int)ImageD2D.Size.Height)
            {
                throw new InvalidOperationException("Different Image Size");
            }

            ImageD2D?.CopyFromMemory(image.Scan0, image.Stride);
        }
    }
}
