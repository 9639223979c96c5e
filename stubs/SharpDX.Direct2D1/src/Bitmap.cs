// Stand-in for the SharpDX.Direct2D1 package: Direct2D bitmaps held as 32-bit premultiplied
// BGRA System.Drawing bitmaps.
using System;
using System.Drawing.Imaging;
using SharpDX.Mathematics.Interop;
using GdiBitmap = System.Drawing.Bitmap;
using GdiPixelFormat = System.Drawing.Imaging.PixelFormat;

namespace SharpDX.Direct2D1
{
    public abstract class Image : Resource
    {
        internal Image(Factory factory) : base(factory)
        {
        }

        protected Image(IntPtr nativePtr) : base(nativePtr)
        {
        }
    }

    public class Bitmap : Image
    {
        private GdiBitmap _pixels;
        private bool _ownsPixels = true;
        private float _dpiX = 96f;
        private float _dpiY = 96f;

        public Bitmap(RenderTarget renderTarget, Size2 size)
            : this(renderTarget, size, new BitmapProperties(renderTarget.PixelFormat))
        {
        }

        public Bitmap(RenderTarget renderTarget, Size2 size, BitmapProperties bitmapProperties)
            : base(renderTarget.Factory)
        {
            SetProperties(bitmapProperties);
            if (size.Width > 0 && size.Height > 0)
            {
                // The PixelFormat from the properties is only recorded and reported by the
                // PixelFormat property, and the pixels stay 32-bit premultiplied. Direct2D creates
                // the bitmap in the requested format.
                _pixels = new GdiBitmap(size.Width, size.Height, GdiPixelFormat.Format32bppPArgb);
            }
        }

        public Bitmap(RenderTarget renderTarget, Size2 size, DataPointer dataPointer, int pitch)
            : this(renderTarget, size)
        {
            CopyFromMemory(dataPointer.Pointer, pitch);
        }

        public Bitmap(RenderTarget renderTarget, Size2 size, DataPointer dataPointer, int pitch, BitmapProperties bitmapProperties)
            : this(renderTarget, size, bitmapProperties)
        {
            CopyFromMemory(dataPointer.Pointer, pitch);
        }

        /// <summary>
        /// Shares the pixels of another bitmap.
        /// </summary>
        public Bitmap(RenderTarget renderTarget, Bitmap bitmap)
            : this(renderTarget, bitmap, null)
        {
        }

        public Bitmap(RenderTarget renderTarget, Bitmap bitmap, BitmapProperties? bitmapProperties)
            : base(renderTarget.Factory)
        {
            SetProperties(bitmapProperties ?? new BitmapProperties(bitmap.PixelFormat) { DpiX = bitmap._dpiX, DpiY = bitmap._dpiY });
            _pixels = bitmap._pixels;
            _ownsPixels = false;
        }

        /// <summary>
        /// A bitmap on a DXGI surface: here the back buffer of a window's swap chain, drawn into
        /// the window when the drawing ends.
        /// </summary>
        public Bitmap(RenderTarget renderTarget, SharpDX.DXGI.Surface surface)
            : this(renderTarget, surface, null)
        {
        }

        public Bitmap(RenderTarget renderTarget, SharpDX.DXGI.Surface surface, BitmapProperties? bitmapProperties)
            : base(renderTarget.Factory)
        {
            SetProperties(bitmapProperties ?? new BitmapProperties(renderTarget.PixelFormat));
            Window = WindowTarget.FromSurface(surface);
            _ownsPixels = false;
        }

        public Bitmap(RenderTarget renderTarget, SharpDX.WIC.BitmapLock bitmapLock)
            : this(renderTarget, bitmapLock, null)
        {
        }

        public Bitmap(RenderTarget renderTarget, SharpDX.WIC.BitmapLock bitmapLock, BitmapProperties? bitmapProperties)
            : this(renderTarget, bitmapLock.Size, bitmapProperties ?? new BitmapProperties(renderTarget.PixelFormat))
        {
            CopyFromMemory(bitmapLock.Data.DataPointer, bitmapLock.Stride);
        }

        public Bitmap(IntPtr nativePtr) : base(nativePtr)
        {
        }

        /// <summary>
        /// The back buffer of a window, when the bitmap was made on a swap chain's surface.
        /// </summary>
        internal WindowTarget Window { get; }

        /// <summary>
        /// The pixels, 32 bits premultiplied BGRA; null for an empty bitmap.
        /// </summary>
        internal GdiBitmap Pixels => Window != null ? Window.Pixels : _pixels;

        /// <summary>
        /// Counts the writes into the pixels, so derived images know when to be made again.
        /// </summary>
        internal int Version { get; private set; }

        public PixelFormat PixelFormat { get; private set; }

        public Size2 PixelSize
        {
            get
            {
                var pixels = Pixels;
                return pixels == null ? new Size2(0, 0) : new Size2(pixels.Width, pixels.Height);
            }
        }

        /// <summary>
        /// The size in device-independent pixels (96 per inch).
        /// </summary>
        public Size2F Size => new Size2F(PixelSize.Width * 96f / _dpiX, PixelSize.Height * 96f / _dpiY);

        public Size2F DotsPerInch => new Size2F(_dpiX, _dpiY);

        public static Bitmap FromWicBitmap(RenderTarget renderTarget, SharpDX.WIC.BitmapSource wicBitmapSource)
        {
            return FromWicBitmap(renderTarget, wicBitmapSource, new BitmapProperties(renderTarget.PixelFormat));
        }

        public static Bitmap FromWicBitmap(RenderTarget renderTarget, SharpDX.WIC.BitmapSource wicBitmapSource, BitmapProperties bitmapProperties)
        {
            var size = wicBitmapSource.Size;
            var bitmap = new Bitmap(renderTarget, size, bitmapProperties);
            var stride = size.Width * 4;
            var data = wicBitmapSource.GetPixels(SharpDX.WIC.PixelFormat.Format32bppPBGRA, out _);
            unsafe
            {
                fixed (byte* p = data)
                {
                    bitmap.CopyFromMemory((IntPtr)p, stride);
                }
            }

            return bitmap;
        }

        public void CopyFromMemory(IntPtr pointer, int pitch)
        {
            var size = PixelSize;
            CopyFromMemory(pointer, pitch, new RawRectangle(0, 0, size.Width, size.Height));
        }

        /// <summary>
        /// Copies rows of 4-byte pixels, pitch bytes apart, into the destination area.
        /// </summary>
        public void CopyFromMemory(IntPtr pointer, int pitch, RawRectangle destinationArea)
        {
            var pixels = Pixels;
            if (pixels == null)
            {
                return;
            }

            var area = System.Drawing.Rectangle.Intersect(
                System.Drawing.Rectangle.FromLTRB(destinationArea.Left, destinationArea.Top, destinationArea.Right, destinationArea.Bottom),
                new System.Drawing.Rectangle(0, 0, pixels.Width, pixels.Height));
            if (area.Width <= 0 || area.Height <= 0)
            {
                return;
            }

            var data = pixels.LockBits(area, ImageLockMode.WriteOnly, GdiPixelFormat.Format32bppPArgb);
            try
            {
                unsafe
                {
                    for (var y = 0; y < area.Height; y++)
                    {
                        var src = (byte*)pointer + (long)pitch * y;
                        var dst = (byte*)data.Scan0 + (long)data.Stride * y;
                        Buffer.MemoryCopy(src, dst, area.Width * 4, area.Width * 4);
                    }
                }
            }
            finally
            {
                pixels.UnlockBits(data);
            }

            Version++;
        }

        public void CopyFromBitmap(Bitmap sourceBitmap)
        {
            var source = sourceBitmap.Pixels;
            var pixels = Pixels;
            if (source == null || pixels == null)
            {
                return;
            }

            using (var g = System.Drawing.Graphics.FromImage(pixels))
            {
                g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                g.DrawImageUnscaled(source, 0, 0);
            }

            Version++;
        }

        private void SetProperties(BitmapProperties properties)
        {
            PixelFormat = properties.PixelFormat;
            _dpiX = properties.DpiX > 0 ? properties.DpiX : 96f;
            _dpiY = properties.DpiY > 0 ? properties.DpiY : 96f;
        }

        protected override void DisposeCore()
        {
            if (_ownsPixels)
            {
                _pixels?.Dispose();
            }

            _pixels = null;
            Window?.Dispose();
        }
    }

    public class Bitmap1 : Bitmap
    {
        public Bitmap1(DeviceContext deviceContext, SharpDX.DXGI.Surface surface)
            : base(deviceContext, surface)
        {
        }
    }
}
