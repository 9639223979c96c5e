/*
 * Paint overlays and bitmap helpers for the Direct2D canvas. Axis draws a horizontal and a
 * vertical line through the viewport's control centre. ImageBackground holds a System.Drawing
 * bitmap and draws it over DisplayRegion at the view scale. In Paint it rebuilds its Direct2D
 * bitmap through BitmapTest.CreateBitmap whenever ResourceCheck rejects the current one.
 * ImageBrushBackground tiles its image across the whole view. GetSub makes a view into part of an
 * image buffer by moving the start pointer, without copying pixels.
 */
using System.Drawing;
using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.Mathematics.Interop;
using Color = System.Drawing.Color;
using Bitmap = SharpDX.Direct2D1.Bitmap;
using RectangleF = System.Drawing.RectangleF;

namespace SysaLix.EasyCanvas.Overlays
{
    /// <summary>
    /// 轴
    /// </summary>
    public class Axis : IPaint
    {
        public void Paint(PaintContext e)
        {
            // A hidden axis returns before any brush is created.
            if (!Visible) return;

            var scale = e.ViewPort;

            // The brush is created and disposed on every paint, so a new Color takes effect on the
            // next frame.
            using (var brush = e.RenderTarget.CreateSolidColorBrush(Color.ToD2DColor()))
            {
                var cent = scale.GetCtrlCenter();

                // Horizontal line across the full viewport width at the centre's Y, then a
                // vertical line across the full height at its X, both in view pixels.
                e.RenderTarget.DrawLine(brush, LineWidth,
                    new RawVector2(0, cent.Y), new RawVector2(scale.ViewPortSize.Width, cent.Y));

                e.RenderTarget.DrawLine(brush, LineWidth,
                    new RawVector2(cent.X, 0), new RawVector2(cent.X, scale.ViewPortSize.Height));
            }
        }

        /// <summary>
        /// 基线的宽度
        /// </summary>
        public float LineWidth { get; set; } = 1;

        /// <summary>
        /// 轴是否可见
        /// </summary>
        public bool Visible { get; set; } = true;

        /// <summary>
        /// 轴线的颜色
        /// </summary>

        public Color Color { get; set; } = Color.FromArgb(128, 128, 128);
    }

    /// <summary>
    /// Direct2D bitmap subclass. Every constructor passes straight to the base, and CreateBitmap is
    /// the route from a System.Drawing bitmap.
    /// </summary>
    public class BitmapTest : Bitmap
    {
        public BitmapTest(RenderTarget renderTarget, Size2 size) : base(renderTarget, size)
        {
        }

        public BitmapTest(RenderTarget renderTarget, Size2 size, BitmapProperties bitmapProperties)
            : base(renderTarget, size, bitmapProperties)
        {
        }

        public BitmapTest(RenderTarget renderTarget, Size2 size, DataPointer dataPointer, int pitch)
            : base(renderTarget, size, dataPointer, pitch)
        {
        }

        public BitmapTest(RenderTarget renderTarget, Size2 size, DataPointer dataPointer, int pitch,
            BitmapProperties bitmapProperties) : base(renderTarget, size, dataPointer, pitch, bitmapProperties)
        {
        }

        public BitmapTest(RenderTarget renderTarget, Bitmap bitmap) : base(renderTarget, bitmap)
        {
        }

        public BitmapTest(RenderTarget renderTarget, Bitmap bitmap, BitmapProperties? bitmapProperties) : base(
            renderTarget, bitmap, bitmapProperties)
        {
        }

        public BitmapTest(RenderTarget renderTarget, SharpDX.DXGI.Surface surface) : base(renderTarget, surface)
        {
        }

        public BitmapTest(RenderTarget renderTarget, SharpDX.DXGI.Surface surface, BitmapProperties? bitmapProperties) :
            base(renderTarget, surface, bitmapProperties)
        {
        }

        public BitmapTest(RenderTarget renderTarget, SharpDX.WIC.BitmapLock bitmapLock) : base(renderTarget, bitmapLock)
        {
        }

        public BitmapTest(RenderTarget renderTarget, SharpDX.WIC.BitmapLock bitmapLock,
            BitmapProperties? bitmapProperties) : base(renderTarget, bitmapLock, bitmapProperties)
        {
        }

        public BitmapTest(System.IntPtr nativePtr) : base(nativePtr)
        {
        }
        /// <summary>
        /// 32-bit BGRA with premultiplied alpha, used by both creation paths.
        /// </summary>
        private static readonly PixelFormat CompatiblePixelFormat = new PixelFormat(SharpDX.DXGI.Format.B8G8R8A8_UNorm, AlphaMode.Premultiplied);
        /// <summary>
        ///     使用像素缓冲创建对象
        /// </summary>
        /// <param name="renderTarget"></param>
        /// <param name="bmp"></param>
        /// <returns></returns>
        public static BitmapTest CreateBitmap(RenderTarget renderTarget,System.Drawing.Bitmap bmp)
        {
            // The staging buffer is packed at width × height × 4 bytes with a row pitch of width ×
            // 4; a 100 × 50 image uses 400 bytes per row and 20 000 bytes in all. The finally
            // block frees it on both paths, after the copy into the Direct2D bitmap has been made.
            System.IntPtr buffer = System.IntPtr.Zero;
            try
            {
                // 32bpp ARGB rows are premultiplied from the locked bits into a packed buffer, as
                // the bitmap is tagged premultiplied.
                if (bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppArgb)
                {
                    var bitmap = new BitmapTest(renderTarget, bmp.Size.ToD2DSize2(), new BitmapProperties
                    {
                        DpiX = bmp.HorizontalResolution,
                        DpiY = bmp.VerticalResolution,
                        PixelFormat = CompatiblePixelFormat
                    });
                    buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(bmp.Width * bmp.Height * 4);
                    var packed = buffer;
                    bmp.LockBitsAction(System.Drawing.Imaging.ImageLockMode.ReadOnly, data =>
                    {
                        // The copy runs inside the lock callback, while the locked bits are still
                        // valid.
                        SharpDXExt.CopyPremultiplied(data, packed);
                        bitmap.CopyFromMemory(packed, bmp.Width * 4);
                    });
                    return bitmap;
                }

                // Any other pixel format is converted to 32-bit pixels in the same packed buffer,
                // and the resulting bitmap is registered with the SharpDX object tracker.
                buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(bmp.Width * bmp.Height * 4);
                bmp.ConvertTo32Bit(buffer);

                var b = new BitmapTest(renderTarget, bmp.Size.ToD2DSize2(), new BitmapProperties
                {
                    DpiX = bmp.HorizontalResolution,
                    DpiY = bmp.VerticalResolution,
                    PixelFormat = CompatiblePixelFormat
                });
                SharpDX.Diagnostics.ObjectTracker.Track(b);
                b.CopyFromMemory(buffer, bmp.Width * 4);
                return b;
            }
            finally
            {
                if (buffer != System.IntPtr.Zero)
                {
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer);
                }
            }
        }
    }

    /// <summary>
    /// Background image drawn in content coordinates. Paint can be limited to the thread that built
    /// the object, and setting Image drops the Direct2D copy through ReloadImage.
    /// </summary>
    public class ImageBackground : IPaint, System.IDisposable,IBounds
    {
        private readonly CanvasBase _canvas;
        /// <summary>
        /// Thread id captured at construction; Paint compares against it only when CheckCrossThread
        /// is set.
        /// </summary>
        private readonly int _threadId;

        public ImageBackground(CanvasBase canvas)
        {
            _threadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
            _canvas = canvas;
        }

        private System.Drawing.Bitmap _image;

        public virtual System.Drawing.Bitmap Image
        {
            get => _image;
            set
            {
                // The old bitmap is disposed before the change events fire. Handlers must not use
                // the previous image; setting the same instance again keeps it.
                if (AutoDispose && !ReferenceEquals(_image, value)) _image?.Dispose();

                OnImageChanging(value);
                _image = value;

                // Setting null keeps the previous DisplayRegion; a new image resets it to its full
                // pixel size.
                if (value != null)
                {
                    DisplayRegion = new RectangleF(0, 0, _image.Width, _image.Height);
                }

                // Drops the Direct2D bitmap so the next Paint builds one from the new image.
                ReloadImage();
                OnImageChanged(value);
            }
        }

        public virtual RectangleF DisplayRegion { get; set; }

        public virtual Bitmap ImageD2D { get; private set; }

        public InterpolationMode InterpolationMode { get; set; } = InterpolationMode.Auto;

        public float HighQualityCubicSharpness { get; set; }

        public bool CheckCrossThread { get; set; } 
        public virtual  bool AutoDispose { get; set; } = true;

        public virtual void Paint(PaintContext e)
        {
            if (CheckCrossThread && System.Threading.Thread.CurrentThread.ManagedThreadId != _threadId)
            {
                throw new System.InvalidOperationException("Check Cross Thread Failed");
            }
            // Nothing to draw when neither bitmap exists.
            if (ImageD2D == null && Image == null)
            {
                return;
            }

            // When the current Direct2D bitmap does not pass ResourceCheck for this render
            // target's factory, it is disposed and rebuilt from Image.
            if (!ResourceCheck.CheckResource(e.RenderTarget.Factory, ImageD2D))
            {
                ImageD2D?.Dispose();
                ImageD2D = BitmapTest.CreateBitmap(e.RenderTarget, Image);
            }
            
            // Drawing happens under the content transform, with DisplayRegion positioned in
            // content units scaled by the view.
            e.TransformAction(TransformType.Content, render =>
            {
                DrawBitmap(e, ImageD2D);
            });
        }

        protected virtual void DrawBitmap(PaintContext e, Bitmap bmp)
        {
            var destRect = new SharpDX.RectangleF(
                DisplayRegion.X * e.ViewPort.Scale, 
                DisplayRegion.Y * e.ViewPort.Scale,
                DisplayRegion.Width * e.ViewPort.Scale, 
                DisplayRegion.Height * e.ViewPort.Scale
                );

            // The scale factor comes from width alone, so the image is scaled uniformly. For
            // example, a 400-pixel-wide region at view scale 0.5 gives a 200-wide target and
            // scaleF 0.5, which under Auto picks HighQualityCubic; a scaleF of 1 or above picks
            // NearestNeighbor.
            var scaleF = destRect.Width / bmp.Size.Width;

            var mode = InterpolationMode;
            if (InterpolationMode == InterpolationMode.Auto)
            {
                if (scaleF < 1)
                {
                    mode = InterpolationMode.HighQualityCubic;
                }
                else if (scaleF >= 1)
                {
                    mode = InterpolationMode.NearestNeighbor;
                }
            }

            // The Scale effect path needs a DeviceContext and is taken only for modes other than
            // NearestNeighbor and Linear. Any other target or mode falls through to a plain
            // DrawBitmap.
            var device = e.RenderTarget as DeviceContext;
            if (device != null && mode!= InterpolationMode.NearestNeighbor && mode!= InterpolationMode.Linear)
            {
                using (var scale = new SharpDX.Direct2D1.Effects.Scale(device))
                {
                    scale.SetInput(0, bmp,true);
                    // The mode is mapped by name, so it must match a ScaleInterpolationMode member
                    // or Enum.Parse throws.
                    scale.InterpolationMode = (ScaleInterpolationMode)System.Enum.Parse(typeof(ScaleInterpolationMode), mode.ToString());
                    scale.Sharpness = HighQualityCubicSharpness;
                    // The effect is drawn at the scaled region offset, matching destRect in the
                    // fallback path.
                    scale.ScaleAmount = new RawVector2(scaleF, scaleF);
                    device.DrawImage(scale, new RawVector2(destRect.X, destRect.Y), SharpDX.Direct2D1.InterpolationMode.Linear);
                    return;
                }
            }

            // Fallback: stretch into destRect at full opacity with nearest-neighbour sampling.
            e.RenderTarget.DrawBitmap(ImageD2D, destRect, 1,SharpDX.Direct2D1.BitmapInterpolationMode.NearestNeighbor);

        }

        public virtual void ReloadImage()
        {
            // Dispose, then clear, so Paint sees no bitmap and later disposals find nothing left
            // to release.
            ImageD2D?.Dispose();
            ImageD2D = null;
        }
        public event System.EventHandler<ImageChangingEventArgs> ImageChanging;
        public event System.EventHandler<ImageChangedEventArgs> ImageChanged;

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Always releases the Direct2D bitmap; the System.Drawing image is released only when
        /// AutoDispose is set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            ImageD2D?.Dispose();
            
            if(AutoDispose)
            _image?.Dispose();
        }
        protected virtual void OnImageChanging(System.Drawing.Bitmap newImage)
        {
            // Both events carry the owning canvas and the new image, which may be null.
            ImageChanging?.Invoke(this, new ImageChangingEventArgs(_canvas, newImage));
        }
        protected virtual void OnImageChanged(System.Drawing.Bitmap newImage)
        {
            ImageChanged?.Invoke(this, new ImageChangedEventArgs(_canvas, newImage));
        }

        public virtual RectangleF GetBounds()
        {
            // Bounds are the unscaled DisplayRegion.
            return DisplayRegion;
        }
    }

    /// <summary>
    /// Tiles its image over the whole view with a wrap-mode brush. The Direct2D bitmap and the
    /// brush are built lazily in Paint and dropped together by ReloadImage.
    /// </summary>
    public class ImageBrushBackground : IPaint, System.IDisposable
    {
        private System.Drawing.Bitmap _image;
        private Bitmap _image2D;
        private BitmapBrush _brush;
        public Canvas Canvas { get; set; }
        public System.Drawing.Bitmap Image
        {
            get => _image;
            set
            {
                // There is no AutoDispose switch here: assigning a different image always disposes
                // the old one.
                if (!ReferenceEquals(_image, value)) _image?.Dispose();
                _image = value;
                ReloadImage();
            }
        }
        public void ReloadImage()
        {
            // The brush is released before the bitmap it was built from.
            _brush?.Dispose();
            _brush = null;
            _image2D?.Dispose();
            _image2D = null;
        }

        public void Paint(PaintContext e)
        {
            if (_image2D == null && _image == null)
            {
                return;
            }

            if (_image2D == null)
            {
                _image2D = e.RenderTarget.CreateBitmap(_image);
            }

            if (_brush == null)
            {
                _brush = new BitmapBrush(e.RenderTarget, _image2D)
                {
                    ExtendModeY = SharpDX.Direct2D1.ExtendMode.Wrap,
                    ExtendModeX = SharpDX.Direct2D1.ExtendMode.Wrap,
                };
            }

            // Wrap mode in both directions repeats the bitmap to cover the full view rectangle.
            e.RenderTarget.FillRectangle(e.ViewPort.GetViewRect().ToD2DRectF(),_brush);
        }
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            // Disposes the System.Drawing image through the Image property.
            Image?.Dispose();
        }
    }

    public static class ImageDataSourceExt
    {
        /// <summary>
        /// Width and height are cut back to the source edges, then floored at zero; for example, x
        /// 90 and width 20 on a 100-wide source give width 10.
        /// </summary>
        public static ImageDataSource GetSub(this IImageDataSource src, int x, int y, int width, int height)
        {
            if (x + width > src.Width)
            {
                width = src.Width - x;
            }

            if (y + height > src.Height)
            {
                height = src.Height - y;
            }

            if (width < 0)
            {
                width = 0;
            }

            if (height < 0)
            {
                height = 0;
            }

            // The start pointer moves by Stride × y + 4 × x bytes, taking 4 bytes per pixel. It
            // keeps the parent's stride, so rows still step through the source. With stride 400, x
            // 10 and y 5 the offset is 2040 bytes, and no pixels are copied.
            return new ImageDataSource(new System.IntPtr(src.Scan0.ToInt64() + (long)src.Stride * y + 4 * x),
                src.Stride, width, height);
        }
    }
}
