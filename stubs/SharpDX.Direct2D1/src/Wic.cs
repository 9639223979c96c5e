// Stand-in for the SharpDX.Direct2D1 package: the WIC (Windows Imaging Component) part. Bitmaps
// are pixel buffers in memory; files are decoded and encoded (BMP, JPEG) with System.Drawing.
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using SharpDX.IO;
using GdiBitmap = System.Drawing.Bitmap;
using GdiPixelFormat = System.Drawing.Imaging.PixelFormat;

namespace SharpDX.WIC
{
    public enum BitmapCreateCacheOption
    {
        NoCache = 0,
        CacheOnDemand = 1,
        CacheOnLoad = 2,
    }

    public enum DecodeOptions
    {
        CacheOnDemand = 0,
        CacheOnLoad = 1,
    }

    [Flags]
    public enum BitmapLockFlags
    {
        Read = 1,
        Write = 2,
    }

    /// <summary>
    /// The WIC pixel format identifiers the canvas uses.
    /// </summary>
    public static class PixelFormat
    {
        public static readonly Guid Format8bppGray = new Guid("6fddc324-4e03-4bfe-b185-3d77768dc908");
        public static readonly Guid Format24bppBGR = new Guid("6fddc324-4e03-4bfe-b185-3d77768dc90c");
        public static readonly Guid Format24bppRGB = new Guid("6fddc324-4e03-4bfe-b185-3d77768dc90d");
        public static readonly Guid Format32bppBGR = new Guid("6fddc324-4e03-4bfe-b185-3d77768dc90e");
        public static readonly Guid Format32bppBGRA = new Guid("6fddc324-4e03-4bfe-b185-3d77768dc90f");
        public static readonly Guid Format32bppPBGRA = new Guid("6fddc324-4e03-4bfe-b185-3d77768dc910");

        /// <summary>
        /// Any format other than the six above throws NotSupportedException in this stub, while WIC
        /// recognises many more pixel formats.
        /// </summary>
        internal static int BytesPerPixel(Guid format)
        {
            if (format == Format8bppGray) return 1;
            if (format == Format24bppBGR || format == Format24bppRGB) return 3;
            if (format == Format32bppBGR || format == Format32bppBGRA || format == Format32bppPBGRA) return 4;
            throw new NotSupportedException("Pixel format " + format + " is not supported.");
        }

        /// <summary>
        /// Converts packed rows between the formats above, through 32-bit BGRA.
        /// </summary>
        internal static byte[] Convert(byte[] src, int width, int height, Guid from, Guid to)
        {
            if (from == to)
            {
                return src;
            }

            var n = width * height;
            var bgra = new byte[n * 4];
            var fromBpp = BytesPerPixel(from);
            for (var i = 0; i < n; i++)
            {
                int s = i * fromBpp, d = i * 4;
                if (from == Format8bppGray)
                {
                    bgra[d] = bgra[d + 1] = bgra[d + 2] = src[s];
                    bgra[d + 3] = 255;
                }
                else if (from == Format24bppRGB)
                {
                    bgra[d] = src[s + 2];
                    bgra[d + 1] = src[s + 1];
                    bgra[d + 2] = src[s];
                    bgra[d + 3] = 255;
                }
                else
                {
                    bgra[d] = src[s];
                    bgra[d + 1] = src[s + 1];
                    bgra[d + 2] = src[s + 2];
                    var a = fromBpp == 4 && from != Format32bppBGR ? src[s + 3] : (byte)255;
                    bgra[d + 3] = a;
                    if (from == Format32bppPBGRA && a != 0 && a != 255)
                    {
                        bgra[d] = (byte)Math.Min(255, bgra[d] * 255 / a);
                        bgra[d + 1] = (byte)Math.Min(255, bgra[d + 1] * 255 / a);
                        bgra[d + 2] = (byte)Math.Min(255, bgra[d + 2] * 255 / a);
                    }
                }
            }

            var toBpp = BytesPerPixel(to);
            var dst = new byte[n * toBpp];
            for (var i = 0; i < n; i++)
            {
                int s = i * 4, d = i * toBpp;
                if (to == Format8bppGray)
                {
                    dst[d] = (byte)((bgra[s + 2] * 299 + bgra[s + 1] * 587 + bgra[s] * 114 + 500) / 1000);
                }
                else if (to == Format24bppRGB)
                {
                    dst[d] = bgra[s + 2];
                    dst[d + 1] = bgra[s + 1];
                    dst[d + 2] = bgra[s];
                }
                else
                {
                    var a = bgra[s + 3];
                    var premultiply = to == Format32bppPBGRA && a != 255;
                    dst[d] = premultiply ? (byte)(bgra[s] * a / 255) : bgra[s];
                    dst[d + 1] = premultiply ? (byte)(bgra[s + 1] * a / 255) : bgra[s + 1];
                    dst[d + 2] = premultiply ? (byte)(bgra[s + 2] * a / 255) : bgra[s + 2];
                    if (toBpp == 4)
                    {
                        dst[d + 3] = to == Format32bppBGR ? (byte)255 : a;
                    }
                }
            }

            return dst;
        }
    }

    public class ImagingFactory : ComObject
    {
        public ImagingFactory()
        {
            NativePointer = SharpDX.Direct2D1.Identity.Next();
        }

        protected override void Dispose(bool disposing)
        {
            NativePointer = IntPtr.Zero;
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// A source of pixels of one size and format.
    /// </summary>
    public abstract class BitmapSource : ComObject
    {
        protected BitmapSource()
        {
            NativePointer = SharpDX.Direct2D1.Identity.Next();
        }

        public abstract Size2 Size { get; }

        public abstract Guid PixelFormat { get; }

        /// <summary>
        /// Packed rows (no padding) of the source's pixels in its own format.
        /// </summary>
        internal abstract byte[] ReadPixels();

        /// <summary>
        /// Packed rows in the format asked for.
        /// </summary>
        internal byte[] GetPixels(Guid format, out int stride)
        {
            var size = Size;
            stride = size.Width * WIC.PixelFormat.BytesPerPixel(format);
            return WIC.PixelFormat.Convert(ReadPixels(), size.Width, size.Height, PixelFormat, format);
        }

        protected override void Dispose(bool disposing)
        {
            NativePointer = IntPtr.Zero;
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Pixels in memory, rows padded to 4 bytes.
    /// </summary>
    public class Bitmap : BitmapSource
    {
        private readonly Guid _format;
        private IntPtr _buffer;

        /// <summary>
        /// The factory and the cache option are ignored, and the buffer is always allocated in
        /// memory at once and zero-filled.
        /// </summary>
        public Bitmap(ImagingFactory factory, int width, int height, Guid pixelFormat, BitmapCreateCacheOption option)
        {
            _format = pixelFormat;
            Width = width;
            Height = height;
            Stride = (width * WIC.PixelFormat.BytesPerPixel(pixelFormat) + 3) & ~3;
            var length = (long)Stride * height;
            _buffer = Marshal.AllocHGlobal(new IntPtr(Math.Max(1, length)));
            unsafe
            {
                var p = (byte*)_buffer;
                for (long i = 0; i < length; i++)
                {
                    p[i] = 0;
                }
            }
        }

        /// <summary>
        /// The source's pixels are read and copied here at creation, whatever the cache option asks
        /// for.
        /// </summary>
        public Bitmap(ImagingFactory factory, BitmapSource source, BitmapCreateCacheOption option)
            : this(factory, source.Size.Width, source.Size.Height, source.PixelFormat, option)
        {
            Write(source.ReadPixels());
        }

        internal int Width { get; }

        internal int Height { get; }

        internal int Stride { get; }

        internal IntPtr Buffer => _buffer;

        public override Size2 Size => new Size2(Width, Height);

        public override Guid PixelFormat => _format;

        /// <summary>
        /// The flags are ignored, and any number of locks may be held at the same time in this
        /// stub. WIC refuses a lock that conflicts with one that is still held.
        /// </summary>
        public BitmapLock Lock(BitmapLockFlags flags) => new BitmapLock(this);

        internal override byte[] ReadPixels()
        {
            var row = Width * WIC.PixelFormat.BytesPerPixel(_format);
            var data = new byte[row * Height];
            for (var y = 0; y < Height; y++)
            {
                Marshal.Copy(_buffer + Stride * y, data, row * y, row);
            }

            return data;
        }

        private void Write(byte[] packed)
        {
            var row = Width * WIC.PixelFormat.BytesPerPixel(_format);
            for (var y = 0; y < Height; y++)
            {
                Marshal.Copy(packed, row * y, _buffer + Stride * y, row);
            }
        }

        /// <summary>
        /// A System.Drawing bitmap over these pixels, for drawing into them (32-bit formats only).
        /// </summary>
        internal GdiBitmap CreateGdiView()
        {
            GdiPixelFormat format;
            if (_format == WIC.PixelFormat.Format32bppBGR) format = GdiPixelFormat.Format32bppRgb;
            else if (_format == WIC.PixelFormat.Format32bppBGRA) format = GdiPixelFormat.Format32bppArgb;
            else if (_format == WIC.PixelFormat.Format32bppPBGRA) format = GdiPixelFormat.Format32bppPArgb;
            else throw new NotSupportedException("Only 32-bit WIC bitmaps can be drawn into.");
            return new GdiBitmap(Width, Height, Stride, format, _buffer);
        }

        protected override void Dispose(bool disposing)
        {
            if (_buffer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_buffer);
                _buffer = IntPtr.Zero;
            }

            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Direct access to a WIC bitmap's pixels.
    /// </summary>
    public class BitmapLock : DisposeBase
    {
        private readonly Bitmap _bitmap;

        internal BitmapLock(Bitmap bitmap)
        {
            _bitmap = bitmap;
        }

        public DataRectangle Data => new DataRectangle(_bitmap.Buffer, _bitmap.Stride);

        public int Stride => _bitmap.Stride;

        public Size2 Size => _bitmap.Size;

        /// <summary>
        /// Disposing releases nothing, since this stub's lock never held anything.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
        }
    }

    public class FormatConverter : BitmapSource
    {
        private BitmapSource _source;
        private Guid _format;

        public FormatConverter(ImagingFactory factory)
        {
        }

        public void Initialize(BitmapSource source, Guid destinationFormat)
        {
            _source = source;
            _format = destinationFormat;
            WIC.PixelFormat.BytesPerPixel(destinationFormat);
        }

        public override Size2 Size => _source.Size;

        public override Guid PixelFormat => _format;

        internal override byte[] ReadPixels() => _source.GetPixels(_format, out _);
    }

    /// <summary>
    /// A stream on a file.
    /// </summary>
    public class WICStream : ComObject
    {
        public WICStream(ImagingFactory factory, string fileName, NativeFileAccess fileAccess)
        {
            NativePointer = SharpDX.Direct2D1.Identity.Next();
            Stream = (fileAccess & NativeFileAccess.Write) != 0
                ? new FileStream(fileName, FileMode.Create, FileAccess.Write)
                : new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        internal Stream Stream { get; }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Stream.Dispose();
            }

            NativePointer = IntPtr.Zero;
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Reads an image file (every format System.Drawing reads) as one 32-bit BGRA frame.
    /// </summary>
    public class BitmapDecoder : ComObject
    {
        private readonly BitmapFrameDecode _frame;

        /// <summary>
        /// The options are ignored: the whole image is decoded here while the decoder is being
        /// built, not on demand.
        /// </summary>
        public BitmapDecoder(ImagingFactory factory, Stream stream, DecodeOptions options)
        {
            NativePointer = SharpDX.Direct2D1.Identity.Next();
            using (var image = System.Drawing.Image.FromStream(stream))
            {
                _frame = new BitmapFrameDecode(image);
            }
        }

        public BitmapDecoder(ImagingFactory factory, WICStream stream, DecodeOptions options)
            : this(factory, stream.Stream, options)
        {
        }

        public BitmapDecoder(ImagingFactory factory, string fileName, DecodeOptions options)
        {
            NativePointer = SharpDX.Direct2D1.Identity.Next();
            using (var stream = File.OpenRead(fileName))
            using (var image = System.Drawing.Image.FromStream(stream))
            {
                _frame = new BitmapFrameDecode(image);
            }
        }

        /// <summary>
        /// Only one frame is ever decoded here, so any index but 0 throws. WIC decoders for
        /// multi-frame files such as GIF or TIFF give every frame.
        /// </summary>
        public BitmapFrameDecode GetFrame(int index)
        {
            if (index != 0)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }

            return _frame;
        }

        protected override void Dispose(bool disposing)
        {
            NativePointer = IntPtr.Zero;
            base.Dispose(disposing);
        }
    }

    public class BitmapFrameDecode : BitmapSource
    {
        private readonly byte[] _pixels;
        private readonly Size2 _size;

        internal BitmapFrameDecode(System.Drawing.Image image)
        {
            _size = new Size2(image.Width, image.Height);
            _pixels = new byte[image.Width * image.Height * 4];
            using (var copy = new GdiBitmap(image.Width, image.Height, GdiPixelFormat.Format32bppArgb))
            {
                using (var g = System.Drawing.Graphics.FromImage(copy))
                {
                    g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                    g.DrawImage(image, new System.Drawing.Rectangle(0, 0, image.Width, image.Height));
                }

                var data = copy.LockBits(new System.Drawing.Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, GdiPixelFormat.Format32bppArgb);
                try
                {
                    for (var y = 0; y < image.Height; y++)
                    {
                        Marshal.Copy(data.Scan0 + data.Stride * y, _pixels, image.Width * 4 * y, image.Width * 4);
                    }
                }
                finally
                {
                    copy.UnlockBits(data);
                }
            }
        }

        public override Size2 Size => _size;

        /// <summary>
        /// Every decoded frame is reported as 32-bit BGRA in this stub, whatever the file holds.
        /// WIC frames keep the pixel format of the file.
        /// </summary>
        public override Guid PixelFormat => WIC.PixelFormat.Format32bppBGRA;

        internal override byte[] ReadPixels() => _pixels;
    }

    /// <summary>
    /// Writes the frames given to it into a stream with System.Drawing when committed.
    /// </summary>
    public abstract class BitmapEncoder : ComObject
    {
        private Stream _stream;

        internal BitmapEncoder()
        {
            NativePointer = SharpDX.Direct2D1.Identity.Next();
        }

        internal List<BitmapFrameEncode> Frames { get; } = new List<BitmapFrameEncode>();

        internal abstract ImageFormat Format { get; }

        /// <summary>
        /// The format written when the frame asks for one the encoder has not.
        /// </summary>
        internal abstract Guid Supported(Guid requested);

        public void Initialize(WICStream stream)
        {
            _stream = stream.Stream;
        }

        public void Initialize(Stream stream)
        {
            _stream = stream;
        }

        public void Commit()
        {
            if (_stream == null)
            {
                throw new InvalidOperationException("The encoder has no stream.");
            }

            foreach (var frame in Frames)
            {
                using (var image = frame.ToGdiBitmap())
                {
                    image.Save(_stream, Format);
                }
            }

            _stream.Flush();
        }

        protected override void Dispose(bool disposing)
        {
            NativePointer = IntPtr.Zero;
            base.Dispose(disposing);
        }
    }

    public class BmpBitmapEncoder : BitmapEncoder
    {
        public BmpBitmapEncoder(ImagingFactory factory)
        {
        }

        internal override ImageFormat Format => ImageFormat.Bmp;

        internal override Guid Supported(Guid requested)
        {
            if (requested == WIC.PixelFormat.Format24bppRGB) return WIC.PixelFormat.Format24bppBGR;
            if (requested == WIC.PixelFormat.Format32bppPBGRA) return WIC.PixelFormat.Format32bppBGRA;
            return requested;
        }
    }

    public class JpegBitmapEncoder : BitmapEncoder
    {
        public JpegBitmapEncoder(ImagingFactory factory)
        {
        }

        internal override ImageFormat Format => ImageFormat.Jpeg;

        internal override Guid Supported(Guid requested)
        {
            return requested == WIC.PixelFormat.Format8bppGray ? requested : WIC.PixelFormat.Format24bppBGR;
        }
    }

    public class BitmapFrameEncode : ComObject
    {
        private readonly BitmapEncoder _encoder;
        private int _width;
        private int _height;
        private Guid _format = Guid.Empty;
        private byte[] _pixels;

        public BitmapFrameEncode(BitmapEncoder encoder)
        {
            NativePointer = SharpDX.Direct2D1.Identity.Next();
            _encoder = encoder;
        }

        /// <summary>
        /// Nothing is set up here and no encoder options are taken. Saving therefore uses
        /// System.Drawing's default settings, for example the default JPEG quality.
        /// </summary>
        public void Initialize()
        {
        }

        public void SetSize(int width, int height)
        {
            _width = width;
            _height = height;
        }

        /// <summary>
        /// Takes the format asked for, or changes it to the nearest one the encoder writes.
        /// </summary>
        public void SetPixelFormat(ref Guid pixelFormat)
        {
            pixelFormat = _encoder.Supported(pixelFormat);
            _format = pixelFormat;
        }

        public void WriteSource(BitmapSource source)
        {
            if (_format == Guid.Empty)
            {
                _format = _encoder.Supported(source.PixelFormat);
            }

            if (_width == 0 || _height == 0)
            {
                _width = source.Size.Width;
                _height = source.Size.Height;
            }

            _pixels = source.GetPixels(_format, out _);
        }

        public void Commit()
        {
            _encoder.Frames.Add(this);
        }

        /// <summary>
        /// The frame as a System.Drawing bitmap of the matching format.
        /// </summary>
        internal GdiBitmap ToGdiBitmap()
        {
            var bpp = WIC.PixelFormat.BytesPerPixel(_format);
            var format = bpp == 1 ? GdiPixelFormat.Format8bppIndexed
                : bpp == 3 ? GdiPixelFormat.Format24bppRgb
                : _format == WIC.PixelFormat.Format32bppBGR ? GdiPixelFormat.Format32bppRgb : GdiPixelFormat.Format32bppArgb;
            var image = new GdiBitmap(_width, _height, format);
            if (bpp == 1)
            {
                var palette = image.Palette;
                for (var i = 0; i < 256; i++)
                {
                    palette.Entries[i] = System.Drawing.Color.FromArgb(i, i, i);
                }

                image.Palette = palette;
            }

            var data = image.LockBits(new System.Drawing.Rectangle(0, 0, _width, _height), ImageLockMode.WriteOnly, format);
            try
            {
                var row = _width * bpp;
                for (var y = 0; y < _height; y++)
                {
                    Marshal.Copy(_pixels, row * y, data.Scan0 + data.Stride * y, row);
                }
            }
            finally
            {
                image.UnlockBits(data);
            }

            return image;
        }

        protected override void Dispose(bool disposing)
        {
            NativePointer = IntPtr.Zero;
            base.Dispose(disposing);
        }
    }
}
