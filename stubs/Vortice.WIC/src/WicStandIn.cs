// Stand-in for the Vortice.WIC package: the Windows Imaging Component is a Windows COM API and the
// package is not served. Only the types and members SysaLix.Imaging.Wic (021) calls are here.
// Bitmaps are plain unmanaged buffers; encoders write BMP, JPEG and TIFF through System.Drawing
// (GDI+, libgdiplus under Mono) and the decoder reads files through System.Drawing.
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using SharpGen.Runtime;
using SharpGen.Runtime.Win32;
using GdiBitmap = System.Drawing.Bitmap;
using GdiPixelFormat = System.Drawing.Imaging.PixelFormat;

namespace Vortice.WIC
{
    public enum DecodeOptions { CacheOnDemand, CacheOnLoad }

    public enum BitmapCreateCacheOption { NoCache, CacheOnDemand, CacheOnLoad }

    public enum BitmapEncoderCacheOption { InMemory, TempFile, NoCache }

    [Flags]
    public enum BitmapLockFlags { Read = 1, Write = 2 }

    public enum TiffCompressionOption { DontCare, None, CCITT3, CCITT4, LZW, RLE, ZIP, LZWHDifferencing }

    /// <summary>Pixel format identifiers (the WIC GUID values).</summary>
    public static class PixelFormat
    {
        public static readonly Guid Format8bppIndexed = new Guid("6fddc324-4e03-4bfe-b185-3d77768dc904");
        public static readonly Guid Format8bppGray = new Guid("6fddc324-4e03-4bfe-b185-3d77768dc908");
        public static readonly Guid Format16bppGray = new Guid("6fddc324-4e03-4bfe-b185-3d77768dc90b");
        public static readonly Guid Format24bppBGR = new Guid("6fddc324-4e03-4bfe-b185-3d77768dc90c");
        public static readonly Guid Format24bppRGB = new Guid("6fddc324-4e03-4bfe-b185-3d77768dc90d");
        public static readonly Guid Format32bppBGRA = new Guid("6fddc324-4e03-4bfe-b185-3d77768dc90f");
        public static readonly Guid Format32bppGrayFloat = new Guid("6fddc324-4e03-4bfe-b185-3d77768dc911");

        internal static int GetBytesPerPixel(Guid format)
        {
            if (format == Format8bppIndexed || format == Format8bppGray) return 1;
            if (format == Format16bppGray) return 2;
            if (format == Format24bppBGR || format == Format24bppRGB) return 3;
            if (format == Format32bppBGRA || format == Format32bppGrayFloat) return 4;
            throw new NotSupportedException($"Pixel format {format} is not supported by the WIC stand-in");
        }
    }

    /// <summary>Container format identifiers (the WIC GUID values).</summary>
    public static class ContainerFormat
    {
        public static readonly Guid Bmp = new Guid("0af1d87e-fcfe-4188-bdeb-a7906471cbe3");
        public static readonly Guid Jpeg = new Guid("19e4a5aa-5662-4fc5-a0c0-1758028e1057");
        public static readonly Guid Tiff = new Guid("163bcc30-e2e9-4f0b-961d-a3e9fdb788a3");
    }

    public struct SizeI
    {
        public int Width;
        public int Height;
    }

    public struct DataRectangle
    {
        public IntPtr DataPointer;
        public int Pitch;
    }

    public class IWICImagingFactory2 : ComObject
    {
        public IWICPalette CreatePalette() => new IWICPalette();

        /// <summary>
        /// The access mode and cache option are ignored, and the file is not opened here. WIC opens
        /// the file when the decoder is created, but here a missing or unreadable file fails only
        /// in GetFrame.
        /// </summary>
        public IWICBitmapDecoder CreateDecoderFromFileName(string fileName, FileAccess desiredAccess, DecodeOptions options)
            => new IWICBitmapDecoder(fileName);

        /// <summary>
        /// The cache option is ignored. The buffer is always allocated in full at once.
        /// </summary>
        public IWICBitmap CreateBitmap(int width, int height, Guid pixelFormat, BitmapCreateCacheOption option)
            => new IWICBitmap(width, height, pixelFormat);

        public IWICStream CreateStream(Stream stream) => new IWICStream(stream);

        /// <summary>
        /// The vendor argument is ignored, and any container format is accepted. An unsupported
        /// format fails only at Commit, whereas WIC fails when the encoder is created.
        /// </summary>
        public IWICBitmapEncoder CreateEncoder(Guid containerFormat, Guid? vendor) => new IWICBitmapEncoder(containerFormat);
    }

    public class IWICPalette : ComObject
    {
        public int[] Colors { get; private set; } = Array.Empty<int>();

        public void InitializeCustom(int[] colors, int colorCount) => Colors = colors.Take(colorCount).ToArray();
    }

    public class IWICStream : ComObject
    {
        internal Stream Stream { get; }

        internal IWICStream(Stream stream) => Stream = stream;
    }

    /// <summary>Pixels held in one unmanaged buffer, rows 4-byte aligned.</summary>
    public class IWICBitmapSource : ComObject
    {
        private IntPtr _buffer;

        internal int Width { get; }
        internal int Height { get; }
        internal int Stride { get; }
        internal IntPtr Buffer => _buffer;

        public Guid PixelFormat { get; }

        internal IWICBitmapSource(int width, int height, Guid pixelFormat)
        {
            Width = width;
            Height = height;
            PixelFormat = pixelFormat;
            Stride = (width * Vortice.WIC.PixelFormat.GetBytesPerPixel(pixelFormat) + 3) & ~3;
            _buffer = Marshal.AllocHGlobal(Math.Max(Stride * height, 1));
        }

        public void GetSize(out int width, out int height)
        {
            width = Width;
            height = Height;
        }

        /// <summary>Copies all rows into buffer at the given stride.</summary>
        public unsafe void CopyPixels(int stride, int bufferSize, IntPtr buffer)
        {
            int rowBytes = Width * Vortice.WIC.PixelFormat.GetBytesPerPixel(PixelFormat);
            if ((long)stride * (Height - 1) + rowBytes > bufferSize) throw new ArgumentException("buffer is too small", nameof(bufferSize));
            for (int y = 0; y < Height; y++)
                System.Buffer.MemoryCopy((byte*)_buffer + (long)Stride * y, (byte*)buffer + (long)stride * y, rowBytes, rowBytes);
        }

        protected override void DisposeCore()
        {
            Marshal.FreeHGlobal(_buffer);
            _buffer = IntPtr.Zero;
        }
    }

    public class IWICBitmap : IWICBitmapSource
    {
        internal IWICBitmap(int width, int height, Guid pixelFormat) : base(width, height, pixelFormat)
        {
        }

        /// <summary>
        /// The lock flags are ignored, and the lock always covers the whole bitmap. Unlike WIC, a
        /// second lock is never refused, and disposing a lock releases nothing.
        /// </summary>
        public IWICBitmapLock Lock(BitmapLockFlags flags) => new IWICBitmapLock(this);
    }

    public class IWICBitmapLock : ComObject
    {
        internal IWICBitmapLock(IWICBitmap bitmap)
        {
            Data = new DataRectangle { DataPointer = bitmap.Buffer, Pitch = bitmap.Stride };
            Size = new SizeI { Width = bitmap.Width, Height = bitmap.Height };
            Stride = bitmap.Stride;
        }

        public DataRectangle Data { get; }
        public SizeI Size { get; }
        public int Stride { get; }
    }

    public class IWICBitmapFrameDecode : IWICBitmapSource
    {
        internal IWICBitmapFrameDecode(int width, int height, Guid pixelFormat) : base(width, height, pixelFormat)
        {
        }
    }

    /// <summary>Reads the first frame of an image file through System.Drawing.</summary>
    public class IWICBitmapDecoder : ComObject
    {
        private readonly string _fileName;

        internal IWICBitmapDecoder(string fileName) => _fileName = fileName;

        public unsafe IWICBitmapFrameDecode GetFrame(int index)
        {
            // Only frame 0 is served, unlike WIC, which serves every frame below the decoder's
            // frame count. The file is read again on each call.
            if (index != 0) throw new ArgumentOutOfRangeException(nameof(index));
            using (var image = new GdiBitmap(_fileName))
            {
                GdiBitmap bmp = image;
                Guid format;
                switch (image.PixelFormat)
                {
                    case GdiPixelFormat.Format8bppIndexed: format = PixelFormat.Format8bppIndexed; break;
                    case GdiPixelFormat.Format24bppRgb: format = PixelFormat.Format24bppBGR; break;
                    case GdiPixelFormat.Format32bppArgb: format = PixelFormat.Format32bppBGRA; break;
                    // Pixel formats other than these three are converted to 32-bit BGRA, whereas a
                    // WIC frame keeps the file's own pixel format.
                    default:
                        bmp = image.Clone(new System.Drawing.Rectangle(0, 0, image.Width, image.Height), GdiPixelFormat.Format32bppArgb);
                        format = PixelFormat.Format32bppBGRA;
                        break;
                }
                try
                {
                    var frame = new IWICBitmapFrameDecode(bmp.Width, bmp.Height, format);
                    var data = bmp.LockBits(new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, bmp.PixelFormat);
                    try
                    {
                        int rowBytes = bmp.Width * PixelFormat.GetBytesPerPixel(format);
                        for (int y = 0; y < bmp.Height; y++)
                            System.Buffer.MemoryCopy((byte*)data.Scan0 + (long)data.Stride * y, (byte*)frame.Buffer + (long)frame.Stride * y, rowBytes, rowBytes);
                    }
                    finally
                    {
                        bmp.UnlockBits(data);
                    }
                    return frame;
                }
                finally
                {
                    if (!ReferenceEquals(bmp, image)) bmp.Dispose();
                }
            }
        }
    }

    /// <summary>Collects frames and writes them to the stream on Commit through System.Drawing.</summary>
    public class IWICBitmapEncoder : ComObject
    {
        private readonly Guid _containerFormat;
        private readonly List<GdiBitmap> _bitmaps = new List<GdiBitmap>();
        private IPropertyBag2 _options;
        private IWICStream _stream;

        internal IWICBitmapEncoder(Guid containerFormat) => _containerFormat = containerFormat;

        /// <summary>
        /// The cache option is ignored. Frames are always held in memory as GDI+ bitmaps until
        /// Commit.
        /// </summary>
        public void Initialize(IWICStream stream, BitmapEncoderCacheOption cacheOption) => _stream = stream;

        public IWICBitmapFrameEncode CreateNewFrame(out IPropertyBag2 encoderOptions)
        {
            encoderOptions = new IPropertyBag2();
            return new IWICBitmapFrameEncode(this);
        }

        /// <summary>A committed frame is converted at once, so it may be disposed before the encoder commits.</summary>
        internal void AddFrame(IWICBitmapFrameEncode frame)
        {
            _options ??= frame.Options;
            _bitmaps.Add(frame.ToGdiBitmap());
        }

        public void Commit()
        {
            if (_stream == null) throw new InvalidOperationException("The encoder is not initialized");
            if (_bitmaps.Count == 0) throw new InvalidOperationException("No frame was committed");
            var bitmaps = _bitmaps;
            try
            {
                if (_containerFormat == ContainerFormat.Jpeg)
                {
                    var quality = _options != null && _options.TryGet("ImageQuality", out var q) ? Convert.ToSingle(q) : 0.9f;
                    var prms = new EncoderParameters(1);
                    prms.Param[0] = new EncoderParameter(Encoder.Quality, (long)Math.Round(Math.Max(0, Math.Min(1, quality)) * 100));
                    bitmaps[0].Save(_stream.Stream, GetCodec(ImageFormat.Jpeg), prms);
                }
                else if (_containerFormat == ContainerFormat.Bmp)
                {
                    bitmaps[0].Save(_stream.Stream, ImageFormat.Bmp);
                }
                else if (_containerFormat == ContainerFormat.Tiff)
                {
                    SaveTiff(bitmaps);
                }
                else
                {
                    throw new NotSupportedException($"Container format {_containerFormat} is not supported by the WIC stand-in");
                }
            }
            finally
            {
                bitmaps.ForEach(b => b.Dispose());
                bitmaps.Clear();
            }
        }

        protected override void DisposeCore() => _bitmaps.ForEach(b => b.Dispose());

        /// <summary>libgdiplus cannot add pages to a TIFF file, so the stand-in writes one page only.</summary>
        private void SaveTiff(List<GdiBitmap> bitmaps)
        {
            if (bitmaps.Count > 1)
                throw new NotSupportedException("The WIC stand-in writes single-page TIFF files only");
            bitmaps[0].Save(_stream.Stream, GetCodec(ImageFormat.Tiff), null);
        }

        private static ImageCodecInfo GetCodec(ImageFormat format)
            => ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == format.Guid);
    }

    public class IWICBitmapFrameEncode : ComObject
    {
        private readonly IWICBitmapEncoder _encoder;
        private IWICBitmapSource _pixels;
        private int _linesWritten;
        private Guid _pixelFormat;
        private int _width, _height;

        internal IPropertyBag2 Options { get; private set; }

        internal IWICBitmapFrameEncode(IWICBitmapEncoder encoder) => _encoder = encoder;

        /// <summary>The options are those handed in here, as WIC reads them when the frame is initialized.</summary>
        public void Initialize(IPropertyBag2 encoderOptions = null) => Options = encoderOptions;

        public void SetPixelFormat(Guid pixelFormat) => _pixelFormat = pixelFormat;

        public void SetSize(int width, int height)
        {
            _width = width;
            _height = height;
        }

        /// <summary>Kept for indexed output only; the stand-in writes gray as 24-bit color.</summary>
        public void SetPalette(IWICPalette palette)
        {
        }

        private IWICBitmapSource Pixels => _pixels ??= new IWICBitmapSource(_width, _height, _pixelFormat);

        public void WriteSource(IWICBitmapSource source)
        {
            if (source.PixelFormat != _pixelFormat) throw new NotSupportedException("The WIC stand-in does not convert pixel formats");
            source.CopyPixels(Pixels.Stride, Pixels.Stride * _height, Pixels.Buffer);
            _linesWritten = _height;
        }

        public unsafe void WritePixels(int lineCount, IntPtr buffer, int stride)
        {
            int rowBytes = _width * PixelFormat.GetBytesPerPixel(_pixelFormat);
            for (int y = 0; y < lineCount && _linesWritten < _height; y++, _linesWritten++)
                System.Buffer.MemoryCopy((byte*)buffer + (long)stride * y, (byte*)Pixels.Buffer + (long)Pixels.Stride * _linesWritten, rowBytes, rowBytes);
        }

        public void Commit()
        {
            if (_linesWritten < _height) throw new InvalidOperationException("Not all lines of the frame were written");
            _encoder.AddFrame(this);
        }

        /// <summary>Converts the frame to a GDI+ bitmap: 32bppBGRA keeps alpha, the rest become 24-bit BGR.</summary>
        internal unsafe GdiBitmap ToGdiBitmap()
        {
            bool alpha = _pixelFormat == PixelFormat.Format32bppBGRA;
            var bmp = new GdiBitmap(_width, _height, alpha ? GdiPixelFormat.Format32bppArgb : GdiPixelFormat.Format24bppRgb);
            var data = bmp.LockBits(new System.Drawing.Rectangle(0, 0, _width, _height), ImageLockMode.WriteOnly, bmp.PixelFormat);
            try
            {
                for (int y = 0; y < _height; y++)
                {
                    byte* src = (byte*)Pixels.Buffer + (long)Pixels.Stride * y;
                    byte* dst = (byte*)data.Scan0 + (long)data.Stride * y;
                    for (int x = 0; x < _width; x++)
                    {
                        if (alpha)
                        {
                            ((uint*)dst)[x] = ((uint*)src)[x];
                            continue;
                        }
                        byte b, g, r;
                        if (_pixelFormat == PixelFormat.Format8bppGray || _pixelFormat == PixelFormat.Format8bppIndexed)
                            b = g = r = src[x];
                        else if (_pixelFormat == PixelFormat.Format16bppGray)
                            b = g = r = (byte)(((ushort*)src)[x] >> 8);
                        else if (_pixelFormat == PixelFormat.Format32bppGrayFloat)
                            b = g = r = (byte)(Math.Max(0f, Math.Min(1f, ((float*)src)[x])) * 255f);
                        else if (_pixelFormat == PixelFormat.Format24bppRGB)
                        {
                            r = src[x * 3];
                            g = src[x * 3 + 1];
                            b = src[x * 3 + 2];
                        }
                        else
                        {
                            b = src[x * 3];
                            g = src[x * 3 + 1];
                            r = src[x * 3 + 2];
                        }
                        dst[x * 3] = b;
                        dst[x * 3 + 1] = g;
                        dst[x * 3 + 2] = r;
                    }
                }
            }
            finally
            {
                bmp.UnlockBits(data);
            }
            return bmp;
        }

        protected override void DisposeCore() => _pixels?.Dispose();
    }
}
