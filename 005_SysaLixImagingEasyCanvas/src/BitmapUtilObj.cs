/*
 * Shows bitmaps from the imaging library on EasyCanvas displays, and paints a checkerboard
 * backdrop. Every image path ends in a BGRA_8U buffer wrapped in ImageDataSourceAdapter, which
 * hands the display the pointer, stride and size that its own LoadImage and UpdateImage read.
 * Input already in that format is passed through (bitmap data) or cloned (bitmap sources); any
 * other format is converted into a temporary, which is disposed once the display call returns. The
 * converter overloads fill a fresh BGRA buffer with the supplied converter and then reuse the
 * bitmap-data overload. TileBackground keeps a small pattern bitmap and brush across paints and
 * tiles them over the view.
 */
using SysaLix.EasyCanvas;
using SysaLix.EasyCanvas.Overlays;
using SysaLix.Imaging.Transform;
using SharpDX.Direct2D1;
using SharpDX.Mathematics.Interop;
using System;
using System.Drawing;
using System.Text;
using SysaLix.EasyCanvas.Objects;

namespace SysaLix.Imaging.EasyCanvas
{
    /// <summary>
    /// Each property reads the wrapped data on every access. Nothing is copied, so the wrapped
    /// object must stay alive and undisposed for as long as the display reads through the adapter.
    /// </summary>
    public sealed class ImageDataSourceAdapter : IImageDataSource
    {
        readonly IBitmapData _data;
        public ImageDataSourceAdapter(IBitmapData data)
        {
            _data = data;
        }
        public IntPtr Scan0 => _data.Scan0;

        public int Stride => _data.Stride;

        public int Width => _data.Width;

        public int Height => _data.Height;
    }

    /// <summary>
    /// These overloads target ImageDisplay. ImageObject3Ext below repeats them one for one for
    /// ImageObject3, so a change made here usually belongs there as well.
    /// </summary>
    public static class ImageDisplayExt
    {
        public static void LoadImage(this ImageDisplay imageDisplay, RenderTarget renderTarget, IBitmapSource image, bool disposeInputImage)
        {
            try
            {
                // Only an exact BGRA_8U format skips conversion. Any other format, including other
                // 8-bit layouts, goes through Convert.
                if (image.PixelFormat == PixelFormatInfo.BGRA_8U)
                {
                    // The using declaration disposes the clone when this block ends, right after
                    // LoadImage returns.
                    using var data = image.CloneData(true);
                    imageDisplay.LoadImage(renderTarget, new ImageDataSourceAdapter(data));
                }
                else
                {
                    using var data = image.Convert(PixelFormatInfo.BGRA_8U);
                    imageDisplay.LoadImage(renderTarget, new ImageDataSourceAdapter(data));
                }
            }
            finally
            {
                // If image is null, reading PixelFormat has already thrown. This finally block
                // still runs, and the null guard stops it from throwing a second time.
                if (disposeInputImage && image != null)
                    image.Dispose();
            }
        }
        /// <summary>
        /// Data already in BGRA_8U is wrapped directly rather than copied. With disposeInputImage
        /// true, it is disposed only after the display call has returned.
        /// </summary>
        public static void LoadImage(this ImageDisplay imageDisplay, RenderTarget renderTarget, IBitmapData image, bool disposeInputImage)
        {
            try
            {
                if (image.PixelFormat == PixelFormatInfo.BGRA_8U)
                {
                    // No temporary exists on this branch, so the caller's buffer is what the
                    // display reads during the call.
                    imageDisplay.LoadImage(renderTarget, new ImageDataSourceAdapter(image));
                }
                else
                {
                    using var data = image.Convert(PixelFormatInfo.BGRA_8U);
                    imageDisplay.LoadImage(renderTarget, new ImageDataSourceAdapter(data));
                }
            }
            finally
            {
                if (disposeInputImage && image != null)
                    image.Dispose();
            }
        }
        /// <summary>
        /// disposeInputImage defaults to false here. The matching UpdateImage overload requires the
        /// argument.
        /// </summary>
        public static void LoadImage(this ImageDisplay imageDisplay, RenderTarget renderTarget,
            IBitmapSource image, IBitmapDataConverter converter, bool disposeInputImage = false)
        {
            try
            {
                // The temporary is sized to the whole image. Passing image.GetRect() converts the
                // full source, written through CopyDst at the temporary's Scan0 and Stride.
                using var tmp = new BitmapData(image.Width, image.Height, PixelFormatInfo.BGRA_8U, true);
                converter.Convert(image, image.GetRect(), new CopyDst(tmp.Scan0, tmp.Stride), tmp.PixelFormat);
                // Passing false stops the inner overload from disposing tmp, which the using
                // declaration already owns. Because tmp is BGRA_8U, the inner call takes its
                // pass-through branch with no second conversion.
                imageDisplay.LoadImage(renderTarget, tmp, false);
            }
            finally
            {
                if (disposeInputImage && image != null)
                    image.Dispose();
            }
        }
        public static void UpdateImage(this ImageDisplay imageDisplay, IBitmapData image, bool disposeInputImage)
        {
            try
            {
                if (image.PixelFormat == PixelFormatInfo.BGRA_8U)
                {
                    // Same pass-through rule as loading: matching data is read in place, with no
                    // intermediate buffer.
                    imageDisplay.UpdateImage(new ImageDataSourceAdapter(image));
                }
                else
                {
                    using var data = image.Convert(PixelFormatInfo.BGRA_8U);
                    imageDisplay.UpdateImage(new ImageDataSourceAdapter(data));
                }
            }
            finally
            {
                if (disposeInputImage && image != null)
                    image.Dispose();
            }
        }
        public static void UpdateImage(this ImageDisplay imageDisplay, IBitmapSource image, bool disposeInputImage)
        {
            try
            {
                if (image.PixelFormat == PixelFormatInfo.BGRA_8U)
                {
                    using var data = image.CloneData(true);
                    imageDisplay.UpdateImage(new ImageDataSourceAdapter(data));
                }
                else
                {
                    using var data = image.Convert(PixelFormatInfo.BGRA_8U);
                    imageDisplay.UpdateImage(new ImageDataSourceAdapter(data));
                }
            }
            finally
            {
                if (disposeInputImage && image != null)
                    image.Dispose();
            }
        }
        /// <summary>
        /// Follows the same steps as the converter LoadImage overload, but needs no render target
        /// because it goes through UpdateImage.
        /// </summary>
        public static void UpdateImage(this ImageDisplay imageDisplay,
            IBitmapSource image, IBitmapDataConverter converter, bool disposeInputImage)
        {
            try
            {
                using var tmp = new BitmapData(image.Width, image.Height, PixelFormatInfo.BGRA_8U, true);
                converter.Convert(image, image.GetRect(), new CopyDst(tmp.Scan0, tmp.Stride), tmp.PixelFormat);
                // false keeps ownership of tmp with the using declaration here.
                imageDisplay.UpdateImage(tmp, false);
            }
            finally
            {
                if (disposeInputImage && image != null)
                    image.Dispose();
            }
        }
    }

    /// <summary>
    /// The parameter is named imageDisplay, but the extended type is ImageObject3. The logic
    /// matches ImageDisplayExt step for step.
    /// </summary>
    public static class ImageObject3Ext
    {
        public static void LoadImage(this ImageObject3 imageDisplay, RenderTarget renderTarget, IBitmapSource image, bool disposeInputImage)
        {
            try
            {
                if (image.PixelFormat == PixelFormatInfo.BGRA_8U)
                {
                    using var data = image.CloneData(true);
                    imageDisplay.LoadImage(renderTarget, new ImageDataSourceAdapter(data));
                }
                else
                {
                    using var data = image.Convert(PixelFormatInfo.BGRA_8U);
                    imageDisplay.LoadImage(renderTarget, new ImageDataSourceAdapter(data));
                }
            }
            finally
            {
                if (disposeInputImage && image != null)
                    image.Dispose();
            }
        }
        public static void LoadImage(this ImageObject3 imageDisplay, RenderTarget renderTarget, IBitmapData image, bool disposeInputImage)
        {
            try
            {
                if (image.PixelFormat == PixelFormatInfo.BGRA_8U)
                {
                    imageDisplay.LoadImage(renderTarget, new ImageDataSourceAdapter(image));
                }
                else
                {
                    using var data = image.Convert(PixelFormatInfo.BGRA_8U);
                    imageDisplay.LoadImage(renderTarget, new ImageDataSourceAdapter(data));
                }
            }
            finally
            {
                if (disposeInputImage && image != null)
                    image.Dispose();
            }
        }
        public static void LoadImage(this ImageObject3 imageDisplay, RenderTarget renderTarget,
            IBitmapSource image, IBitmapDataConverter converter, bool disposeInputImage)
        {
            try
            {
                using var tmp = new BitmapData(image.Width, image.Height, PixelFormatInfo.BGRA_8U, true);
                converter.Convert(image, image.GetRect(), new CopyDst(tmp.Scan0, tmp.Stride), tmp.PixelFormat);
                // false prevents a double dispose of tmp, which this method's using declaration
                // releases.
                imageDisplay.LoadImage(renderTarget, tmp, false);
            }
            finally
            {
                if (disposeInputImage && image != null)
                    image.Dispose();
            }
        }
        public static void UpdateImage(this ImageObject3 imageDisplay, IBitmapData image, bool disposeInputImage)
        {
            try
            {
                if (image.PixelFormat == PixelFormatInfo.BGRA_8U)
                {
                    imageDisplay.UpdateImage(new ImageDataSourceAdapter(image));
                }
                else
                {
                    using var data = image.Convert(PixelFormatInfo.BGRA_8U);
                    imageDisplay.UpdateImage(new ImageDataSourceAdapter(data));
                }
            }
            finally
            {
                if (disposeInputImage && image != null)
                    image.Dispose();
            }
        }
        public static void UpdateImage(this ImageObject3 imageDisplay, IBitmapSource image, bool disposeInputImage)
        {
            try
            {
                if (image.PixelFormat == PixelFormatInfo.BGRA_8U)
                {
                    using var data = image.CloneData(true);
                    imageDisplay.UpdateImage(new ImageDataSourceAdapter(data));
                }
                else
                {
                    using var data = image.Convert(PixelFormatInfo.BGRA_8U);
                    imageDisplay.UpdateImage(new ImageDataSourceAdapter(data));
                }
            }
            finally
            {
                if (disposeInputImage && image != null)
                    image.Dispose();
            }
        }
        public static void UpdateImage(this ImageObject3 imageDisplay,
            IBitmapSource image, IBitmapDataConverter converter, bool disposeInputImage)
        {
            try
            {
                using var tmp = new BitmapData(image.Width, image.Height, PixelFormatInfo.BGRA_8U, true);
                converter.Convert(image, image.GetRect(), new CopyDst(tmp.Scan0, tmp.Stride), tmp.PixelFormat);
                // The inner call sees a BGRA_8U buffer and forwards it without converting again.
                imageDisplay.UpdateImage(tmp, false);
            }
            finally
            {
                if (disposeInputImage && image != null)
                    image.Dispose();
            }
        }
    }

    /// <summary>
    /// Paints a two-colour checkerboard over the whole viewport. Its GPU resources are built lazily
    /// in Paint and are rebuilt only when the flags or the render target call for it.
    /// </summary>
    public sealed class TileBackground : IPaint, IDisposable
    {
        /// <summary>
        /// Staging buffer on the CPU side holding one repeat of the pattern, two blocks by two
        /// blocks. It is uploaded into _bitmapD2D.
        /// </summary>
        private BitmapData _raw;
        private SharpDX.Direct2D1.Bitmap _bitmapD2D;
        private BitmapBrush _brush;
        /// <summary>
        /// Native pointer of the render target that created _bitmapD2D. Paint compares it against
        /// the current target on each call.
        /// </summary>
        private IntPtr _renderTargetPtr;

        private BGR_8U _color1;
        private BGR_8U _color2;
        private int _blockWidth;

        /// <summary>
        /// _initRequired reallocates both bitmaps and always forces a reload. _reloadRequired only
        /// redraws the pixels and rebuilds the brush. Both start true, so the first Paint does the
        /// full setup.
        /// </summary>
        private bool _reloadRequired = true;
        private bool _initRequired = true;
        /// <summary>
        /// Defaults to white and light grey blocks, 10 pixels wide.
        /// </summary>
        public TileBackground()
            : this(new BGR_8U(255, 255, 255), new BGR_8U(204, 204, 204), 10)
        { }
        /// <summary>
        /// blockWidth is the side of one square in pixels. The stored pattern is twice that on each
        /// side.
        /// </summary>
        public TileBackground(BGR_8U color1, BGR_8U color2, int blockWidth = 10)
        {
            _blockWidth = blockWidth;
            _color1 = color1;
            _color2 = color2;
        }
        public BGR_8U Color1
        {
            get => _color1;
            set
            {
                // A colour change keeps the current bitmap size, so only a pixel reload is
                // requested.
                _color1 = value;
                _reloadRequired = true;
            }
        }
        public BGR_8U Color2
        {
            get => _color2;
            set
            {
                _color2 = value;
                _reloadRequired = true;
            }
        }
        public int BlockWidth
        {
            get => _blockWidth;
            set
            {
                // The bitmap size depends on the block width, so a change needs full reallocation
                // rather than just a reload.
                _blockWidth = value;
                _initRequired = true;
            }
        }
        public void Paint(PaintContext e)
        {
            // A Direct2D bitmap belongs to the render target that created it, so a different
            // render target forces a rebuild, as does the first paint.
            if (_bitmapD2D == null || _renderTargetPtr != e.RenderTarget.NativePointer)
                _initRequired = true;

            if (_initRequired)
            {
                _raw?.Dispose();
                // With blockWidth 10, the buffer is 20 by 20 pixels and holds four 10 by 10
                // blocks.
                _raw = new BitmapData(_blockWidth * 2, _blockWidth * 2, PixelFormatInfo.BGRA_8U, true);

                _bitmapD2D?.Dispose();
                _bitmapD2D = e.RenderTarget.CreateBitmap(new Size(_raw.Width, _raw.Height));
                // The pointer is recorded only after the new bitmap exists, so it always matches
                // the target that owns _bitmapD2D.
                _renderTargetPtr = e.RenderTarget.NativePointer;

                _initRequired = false;
                // A freshly created bitmap has no pattern yet, so every reallocation is followed
                // by a reload.
                _reloadRequired = true;
            }
            if (_reloadRequired)
            {

                // The BGR channels are copied into BGRA order with alpha 255, so both colours
                // paint fully opaque.
                var c1 = new BGRA_8U(_color1.B, _color1.G, _color1.R, 255);
                var c2 = new BGRA_8U(_color2.B, _color2.G, _color2.R, 255);
                _raw.Clear(c1);
                // After the whole buffer is cleared to colour 1, these fills place colour 2 at
                // offsets (blockWidth, 0) and (0, blockWidth). Diagonal blocks then share a
                // colour; with a width of 10, the second colour covers the 10 to 19 by 0 to 9 and
                // 0 to 9 by 10 to 19 squares.
                Processor.Fill(_raw, _blockWidth, 0, _blockWidth, _blockWidth, c2);
                Processor.Fill(_raw, 0, _blockWidth, _blockWidth, _blockWidth, c2);

                // Copies the finished pattern to the GPU bitmap, using the staging buffer's stride
                // for the row pitch.
                _bitmapD2D.CopyFromMemory(_raw.Scan0, _raw.Stride);

                // The brush is dropped so the block below rebuilds it against the current render
                // target. After a reallocation, it must then reference the new bitmap rather than
                // the disposed one.
                _brush?.Dispose();
                _brush = null;
                _reloadRequired = false;
            }
            if (_brush is null)
            {
                // Wrap in both directions repeats the small bitmap endlessly, turning one 2 by 2
                // cell into a checkerboard over a rectangle of any size.
                _brush = new BitmapBrush(e.RenderTarget, _bitmapD2D)
                {
                    ExtendModeX = ExtendMode.Wrap,
                    ExtendModeY = ExtendMode.Wrap,
                };
            }

            // No brush transform is set, so tile positions follow the render target's coordinate
            // origin rather than the corner of the view rectangle.
            e.RenderTarget.FillRectangle(e.ViewPort.GetViewRect().ToD2DRectF(), _brush);
        }
        public void Dispose()
        {
            _bitmapD2D?.Dispose();
            _brush?.Dispose();
        }
    }
}
