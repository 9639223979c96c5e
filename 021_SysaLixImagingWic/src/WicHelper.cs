/*
 * Moves images between files or streams and the library's bitmap types through one shared WIC
 * factory. Loading decodes the first frame of a file into a new BitmapData. BMP and JPEG saving
 * first copies the source into a temporary WIC bitmap through a WicBitmapAdapter, while TIFF
 * saving passes an IBitmapData's buffer straight to the encoder and can add further pages. Each
 * save runs the same encoder sequence: initialize the encoder on a stream wrapper, create a frame,
 * apply options, set format and size, write pixels, commit the frame, then commit the encoder.
 * GetFormat and GetWicFormat translate between WIC pixel-format GUIDs and PixelFormatInfo.
 */
using SysaLix.Imaging.Utility;
using SharpGen.Runtime;
using SharpGen.Runtime.Win32;
using System;
using System.IO;
using Vortice.WIC;

namespace SysaLix.Imaging.Wic
{
    /// <summary>
    /// Helpers for loading and saving images with WIC.
    /// </summary>
    public static class WicHelper
    {
        /// <summary>
        /// WIC factory
        /// </summary>
        public static readonly IWICImagingFactory2 Factory = new IWICImagingFactory2();

        /// <summary>
        /// Create a palette specifically of AlphaGray_8U.
        /// </summary>
        public static IWICPalette CreateGray8Palette(this IWICImagingFactory2 factory)
        {
            // Builds 256 entries in which entry i has all four bytes equal to i, so alpha and
            // every colour channel equal the index; for example, index 128 gives 0x80808080 and
            // index 0 gives zero.
            var pallete = new int[256];
            for (int i = 0; i < pallete.Length; i++)
            {
                int c = i << 24 | i << 16 | i << 8 | i;
                pallete[i] = c;
            }
            var p = factory.CreatePalette();
            p.InitializeCustom(pallete, pallete.Length);
            return p;
        }

        /// <summary>
        /// Load image from file by using WIC.
        /// </summary>
        public static BitmapData WicLoadImageFromFile(string file)
        {
            // CacheOnDemand decodes pixels only when they are requested. The decoder, frame and
            // source are disposed on return, after CopyPixels has filled the returned buffer, so
            // the result does not depend on them.
            using (var decode = Factory.CreateDecoderFromFileName(file, FileAccess.Read, DecodeOptions.CacheOnDemand))
            {
                // Only frame 0 is read, so later pages of multi-frame files are ignored.
                using (var frame = decode.GetFrame(0))
                {
                    using (var source = frame.QueryInterface<IWICBitmapSource>())
                    {
                        source.GetSize(out var w, out var h);
                        // An unmapped source format throws NotSupportedException here, before any
                        // buffer is allocated.
                        var format = WicHelper.GetFormat(source.PixelFormat);
                        var bmp = new BitmapData(w, h, format, true);
                        // Copies the whole image, because no rectangle is given, using the new
                        // buffer's stride; the size argument is the length FormatHelper derives
                        // from that stride and the height.
                        source.CopyPixels(bmp.Stride, (int)FormatHelper.GetDataLength(bmp.Stride, bmp.Height), bmp.Scan0);
                        return bmp;
                    }
                }
            }
        }

        /// <summary>
        /// Save the wic format data
        /// </summary>
        public static void WicSaveToBmpFile(this IBitmapSource data, string file)
        {
            // File.Create replaces any existing file, and the stream stays open until the encoder
            // has committed.
            using (var stream = File.Create(file))
            {
                WicSaveToBmpStream(data, stream);
            }
        }

        /// <summary>
        /// Save the wic format data
        /// </summary>
        public static void WicSaveToBmpStream(this IBitmapSource data, Stream stream)
        {
            // The temporary bitmap has the source's size and WIC format, so CopyPixelsTo needs no
            // conversion; an unmapped format throws here, before anything is written to the
            // stream.
            using (var wicBmp = Factory.CreateBitmap(data.Width, data.Height, data.GetWicFormat(), BitmapCreateCacheOption.CacheOnLoad))
            {
                // The adapter's using block closes before encoding starts, so its lock on wicBmp
                // is released before WriteSource reads the bitmap.
                using (var _ = new WicBitmapAdapter(wicBmp))
                {
                    data.CopyPixelsTo(_);
                }

                using (var iStream = Factory.CreateStream(stream))
                {
                    // A null vendor GUID lets the factory choose the BMP encoder.
                    using (var bmpEncoder = Factory.CreateEncoder(ContainerFormat.Bmp, default(Guid?)))
                    {
                        bmpEncoder.Initialize(iStream, BitmapEncoderCacheOption.NoCache);
                        { using (var frame = bmpEncoder.CreateNewFrame(out var encodeOption))
                            {
                                // The BMP frame is initialized without an options bag, so no
                                // encoder options are set.
                                frame.Initialize();
                                frame.SetPixelFormat(data.GetWicFormat());
                                frame.SetSize(data.Width, data.Height);
                                frame.SetPalette(Factory.CreateGray8Palette());
                                frame.WriteSource(wicBmp);
                                frame.Commit();
                                // The encoder commit comes after the frame commit and finalizes
                                // the container in the stream before the stream wrapper is
                                // disposed.
                                bmpEncoder.Commit();
                            }}
                    }}
            }
        }

        /// <summary>
        /// Save the wic format data
        /// </summary>
        public static void WicSaveToJpegFile(this IBitmapSource data, string file, JpegParams @params = null)
        {
            using (var stream = File.Create(file))
            {
                WicSaveToJpegStream(data, stream, @params);
            }
        }

        /// <summary>
        /// Save the wic format data
        /// </summary>
        public static void WicSaveToJpegStream(this IBitmapSource data, Stream stream, JpegParams @params = null)
        {
            // Uses the same staging as the BMP path: a temporary bitmap of matching size and
            // format, filled through an adapter whose lock is released before encoding.
            using (var wicBmp = Factory.CreateBitmap(data.Width, data.Height, data.GetWicFormat(), BitmapCreateCacheOption.CacheOnLoad))
            {
                using (var _ = new WicBitmapAdapter(wicBmp))
                {
                    data.CopyPixelsTo(_);
                }

                using (var iStream = Factory.CreateStream(stream))
                {
                    using (var bmpEncoder = Factory.CreateEncoder(ContainerFormat.Jpeg, default(Guid?)))
                    {
                        bmpEncoder.Initialize(iStream, BitmapEncoderCacheOption.NoCache);
                        { using (var frame = bmpEncoder.CreateNewFrame(out var encodeOption))
                        {
                            // With no params the option bag is left untouched, so the encoder's
                            // own defaults apply rather than the 0.90 quality of
                            // JpegParams.Default.
                            if (@params != null)
                            {
                                @params.InitPropertyBag(encodeOption);
                            }
                            // Options have to be in the bag before this call, because the frame
                            // takes them when it is initialized.
                            frame.Initialize(encodeOption);
                            frame.SetPixelFormat(data.GetWicFormat());
                            frame.SetSize(data.Width, data.Height);
                            frame.SetPalette(Factory.CreateGray8Palette());
                            frame.WriteSource(wicBmp);
                            frame.Commit();
                            bmpEncoder.Commit();
                        }}
                    }
                }
            }
        }

        /// <summary>
        /// Save the wic format data
        /// </summary>
        public static void WicSaveToTiffFile(this IBitmapData data, string file, TiffParams @params = null)
        {
            using (var stream = File.Create(file))
            {
                WicSaveToTiffStream(data, stream, @params);
            }
        }

        /// <summary>
        /// Save the wic format data
        /// </summary>
        public static void WicSaveToTiffFile(this IBitmapData data, string file, TiffParams @params = null, params IBitmapData[] pages)
        {
            using (var stream = File.Create(file))
            {
                WicSaveToTiffStream(data, stream, @params, pages);
            }
        }

        /// <summary>
        /// Save the wic format data
        /// </summary>
        public static void WicSaveToTiffStream(this IBitmapData data, Stream stream, TiffParams @params = null)
        {
            // No intermediate WIC bitmap is made here, unlike the BMP and JPEG paths; the frame
            // reads straight from the caller's buffer, which is why this takes IBitmapData rather
            // than IBitmapSource.
            using (var iStream = Factory.CreateStream(stream))
            {
                using (var bmpEncoder = Factory.CreateEncoder(ContainerFormat.Tiff, default(Guid?)))
                {
                    bmpEncoder.Initialize(iStream, BitmapEncoderCacheOption.NoCache);
                    { using (var frame = bmpEncoder.CreateNewFrame(out var encodeOption))
                        {
                            {
                                if (@params != null)
                                {
                                    @params.InitPropertyBag(encodeOption);
                                }
                                frame.Initialize(encodeOption);
                                frame.SetPixelFormat(data.GetWicFormat());
                                frame.SetSize(data.Width, data.Height);
                                // Reads data.Height rows spaced data.Stride bytes apart from
                                // Scan0, so Stride must be the buffer's real row pitch; for a
                                // 100-pixel-wide BGR_8U image that is at least 300 bytes.
                                frame.WritePixels(data.Height, data.Scan0, data.Stride); ;
                                frame.Commit();
                                bmpEncoder.Commit();
                            }}
                    }}
            }}

        /// <summary>
        /// Save the wic format data
        /// </summary>
        public static void WicSaveToTiffStream(this IBitmapData data, Stream stream, TiffParams @params = null, params IBitmapData[] pages)
        {
            using (var iStream = Factory.CreateStream(stream))
            {
                using (var bmpEncoder = Factory.CreateEncoder(ContainerFormat.Tiff, default(Guid?)))
                {
                    bmpEncoder.Initialize(iStream, BitmapEncoderCacheOption.NoCache);
                    { using (var frame = bmpEncoder.CreateNewFrame(out var encodeOption))
                        {
                            {
                                if (@params != null)
                                {
                                    @params.InitPropertyBag(encodeOption);
                                }
                                frame.Initialize(encodeOption);
                                frame.SetPixelFormat(data.GetWicFormat());
                                frame.SetSize(data.Width, data.Height);
                                frame.WritePixels(data.Height, data.Scan0, data.Stride); ;
                                frame.Commit();
                                // Each extra page gets its own frame and its own option bag filled
                                // from the same params, so all pages share the compression
                                // settings; with an empty array the output matches the single-page
                                // overload.
                                foreach (var page in pages)
                                {
                                    using (var encoder = bmpEncoder.CreateNewFrame(out var option))
                                    {
                                        if (@params != null)
                                        {
                                            @params.InitPropertyBag(option);
                                        }
                                        encoder.Initialize(option);
                                        // Format and size come from the page itself, so pages may
                                        // differ from the first frame and from one another.
                                        encoder.SetPixelFormat(page.GetWicFormat());
                                        encoder.SetSize(page.Width, page.Height);
                                        encoder.WritePixels(page.Height, page.Scan0, page.Stride);
                                        encoder.Commit();
                                    }
                                }
                                // The encoder is committed only once every frame has been
                                // committed, because this finalizes the container.
                                bmpEncoder.Commit();
                            }
                        }}
                }}}

        /// <summary>
        /// Both 8bpp indexed and 8bpp grey map to Gray_8U, so indexed pixels come through as their
        /// raw index bytes. Any GUID not listed throws NotSupportedException.
        /// </summary>
        public static PixelFormatInfo GetFormat(Guid wicFormat)
        {
            if (wicFormat == PixelFormat.Format8bppIndexed)
                return PixelFormatInfo.Gray_8U;
            if (wicFormat == PixelFormat.Format8bppGray)
                return PixelFormatInfo.Gray_8U;
            if (wicFormat == PixelFormat.Format16bppGray)
                return PixelFormatInfo.Gray_16U;
            if (wicFormat == PixelFormat.Format32bppGrayFloat)
                return PixelFormatInfo.Gray_32F;
            if (wicFormat == PixelFormat.Format24bppRGB)
                return PixelFormatInfo.RGB_8U;
            if (wicFormat == PixelFormat.Format24bppBGR)
                return PixelFormatInfo.BGR_8U;
            if (wicFormat == PixelFormat.Format32bppBGRA)
                return PixelFormatInfo.BGRA_8U;
            throw new NotSupportedException();
        }

        /// <summary>
        /// Looks up the bitmap's format GUID and throws in the same cases as the GUID overload.
        /// </summary>
        public static PixelFormatInfo GetFormat(this IWICBitmap bmp)
        {
            var pixelFormat = GetFormat(bmp.PixelFormat);
            return pixelFormat;
        }

        /// <summary>
        /// Does the reverse mapping used when saving. Gray_8U maps to 8bpp grey and never to
        /// indexed, so an indexed file read by WicLoadImageFromFile is saved back as 8bpp grey.
        /// Formats outside the six cases throw NotSupportedException, with the format as the
        /// message.
        /// </summary>
        public static Guid GetWicFormat(this IBitmapSource source)
        {
            return ((KnownFormat)source.PixelFormat) switch
            {
                KnownFormat.Gray_8U => PixelFormat.Format8bppGray,
                KnownFormat.Gray_16U => PixelFormat.Format16bppGray,
                KnownFormat.BGR_8U => PixelFormat.Format24bppBGR,
                KnownFormat.RGB_8U => PixelFormat.Format24bppRGB,
                KnownFormat.BGRA_8U => PixelFormat.Format32bppBGRA,
                KnownFormat.Gray_32F => PixelFormat.Format32bppGrayFloat,
                _ => throw new NotSupportedException(string.Format("{0}", source.PixelFormat)),
            };
        }
    }
}
