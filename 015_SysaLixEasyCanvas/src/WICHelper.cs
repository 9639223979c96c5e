/*
 * Loads, converts and saves images through WIC on one shared imaging factory, and turns decoded
 * images into Direct2D bitmaps. The decoding loaders read only frame 0 and send it through a
 * FormatConverter when a pixel format is asked for. They return either a WIC bitmap cached on load
 * or a Direct2D bitmap made for a given render target. LoadBitmap8 instead copies raw GDI+ pixel
 * bytes into a gray WIC bitmap before converting. The savers encode a single frame as BMP or JPEG.
 */
using SharpDX.Direct2D1;
using SharpDX.IO;
using SharpDX.WIC;
using System;
using Bitmap = SharpDX.WIC.Bitmap;
using BitmapDecoder = SharpDX.WIC.BitmapDecoder;
using PixelFormat = SharpDX.WIC.PixelFormat;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace SysaLix.EasyCanvas
{
    public static class WICHelper
    {
        /// <summary>
        /// Win32 block copy that LoadBitmap8 uses to move pixel bytes from GDI+ memory into the WIC
        /// buffer.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern void CopyMemory(IntPtr dest, IntPtr src, uint count);

        /// <summary>
        /// Source bytes are read as one gray byte per pixel, so the result matches the image only
        /// when the GDI+ bitmap holds 8-bit pixels. The gray copy is then converted to
        /// targetFormat.
        /// </summary>
        public static Bitmap LoadBitmap8(this System.Drawing.Bitmap bitmap, Guid targetFormat)
        {
            var imagingFactory = DefaultImagingFactory;
            // CacheOnLoad gives the bitmap its own pixel memory, which the write lock below fills.
            var bc = new Bitmap(imagingFactory, bitmap.Width, bitmap.Height, PixelFormat.Format8bppGray, BitmapCreateCacheOption.CacheOnLoad);

            GdiDrawingHelper.LockBitsAction(bitmap, (bitmapData) => 
            {
                using (var stream = bc.Lock(BitmapLockFlags.Write))
                {
                    var pBits = stream.Data.DataPointer;
                    var pData = bitmapData.Scan0;
                    // Copies the smaller of the two strides times Height in one block, e.g. stride 1024
                    // and height 768 copy 786432 bytes; this assumes the WIC buffer rows have the same stride and
                    // that the GDI+ stride is positive.
                    CopyMemory(pBits, pData, (uint)(Math.Min(bitmapData.Stride, stream.Data.Pitch) * bitmapData.Height));
                }
            });

            // The returned bitmap is also created with CacheOnLoad, so it copies the converted
            // pixels and stays valid after bc is disposed.
            using (bc)
            {
                var formatConverter = new FormatConverter(DefaultImagingFactory);
                formatConverter.Initialize(bc, targetFormat);
                return new Bitmap(DefaultImagingFactory, formatConverter, BitmapCreateCacheOption.CacheOnLoad);
            }
        }

        /// <summary>
        /// Shared by every method here and by WICImageSource. As a static field initializer, it is
        /// ready before any of these methods runs.
        /// </summary>
        public readonly static ImagingFactory DefaultImagingFactory = new ImagingFactory();

        /// <summary>
        /// CacheOnLoad copies frame 0's pixels, so the decoder and frame can be disposed before
        /// returning. The stream itself is left for the caller to dispose.
        /// </summary>
        public static Bitmap LoadBitmap(Stream stream)
        {
            using (var decoder = new BitmapDecoder(DefaultImagingFactory, stream, DecodeOptions.CacheOnDemand))
            {
                using (var frame = decoder.GetFrame(0))
                    return new Bitmap(DefaultImagingFactory, frame, BitmapCreateCacheOption.CacheOnLoad);
            }
        }

        /// <summary>
        /// Same as LoadBitmap(Stream), except the frame passes through a converter into
        /// wicPixelFormat before it is copied.
        /// </summary>
        public static Bitmap LoadBitmap(Stream stream, Guid wicPixelFormat)
        {
            using (var decoder = new BitmapDecoder(DefaultImagingFactory, stream, DecodeOptions.CacheOnDemand))
            {
                using (var frame = decoder.GetFrame(0))
                {
                    using (var converter = new FormatConverter(DefaultImagingFactory))
                    {
                        converter.Initialize(frame, wicPixelFormat);
                        return new Bitmap(DefaultImagingFactory, converter, BitmapCreateCacheOption.CacheOnLoad);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the file through a read-only WICStream, which is disposed along with the decoder
        /// once the copy is made.
        /// </summary>
        public static Bitmap LoadBitmap(string file)
        {
            using (var stream = new WICStream(DefaultImagingFactory, file, NativeFileAccess.Read))
            {
                using (var decoder = new BitmapDecoder(DefaultImagingFactory, stream, DecodeOptions.CacheOnDemand))
                {
                    using (var frame = decoder.GetFrame(0))
                        return new Bitmap(DefaultImagingFactory, frame, BitmapCreateCacheOption.CacheOnLoad);
                }
            }
        }

        /// <summary>
        /// Returns the FormatConverter itself rather than a bitmap copied from it, so its pixels
        /// are produced when the caller reads them, and the caller owns the converter.
        /// </summary>
        public static SharpDX.WIC.BitmapSource LoadBitmap(string file, Guid wicPixelFormat)
        {
            using (var stream = new WICStream(DefaultImagingFactory, file, NativeFileAccess.Read))
            {
                using (var decoder = new BitmapDecoder(DefaultImagingFactory, stream, DecodeOptions.CacheOnDemand))
                {
                    using (var frame = decoder.GetFrame(0))
                    {
                        var converter = new FormatConverter(DefaultImagingFactory);
                        converter.Initialize(frame, wicPixelFormat);
                        return converter;
                    }
                }
            }
        }

        public static void SaveBitmap(this Bitmap wicBitmap, string fileName)
        {
            // Saves as BMP in 24bpp RGB.
            wicBitmap.SaveBitmap(fileName, PixelFormat.Format24bppRGB);
        }

        /// <summary>
        /// The frame steps run in the order WIC expects: Initialize, SetSize, SetPixelFormat and
        /// WriteSource, then the frame's Commit before the encoder's Commit finishes the file.
        /// </summary>
        public static void SaveBitmap(this Bitmap wicBitmap, string fileName, Guid wicPixelFormat)
        {
            var imagingFactory = DefaultImagingFactory;
            using (var stream = new WICStream(imagingFactory, fileName, NativeFileAccess.Write))
            {
                using (var encoder = new BmpBitmapEncoder(imagingFactory))
                {
                    encoder.Initialize(stream);
                    using (var bitmapFrameEncode = new BitmapFrameEncode(encoder))
                    {
                        bitmapFrameEncode.Initialize();
                        bitmapFrameEncode.SetSize(wicBitmap.Size.Width, wicBitmap.Size.Height);
                        // Passed by ref because the encoder may swap the requested format for the
                        // closest one it supports.
                        bitmapFrameEncode.SetPixelFormat(ref wicPixelFormat);
                        bitmapFrameEncode.WriteSource(wicBitmap);
                        bitmapFrameEncode.Commit();
                    }

                    //commit save the changes
                    encoder.Commit();
                }
            }
        }


        /// <summary>
        /// Follows the same sequence as SaveBitmap, but with a JPEG encoder and no SetPixelFormat
        /// call.
        /// </summary>
        public static void SaveJpeg(this Bitmap wicBitmap, string fileName)
        {
            var imagingFactory = DefaultImagingFactory;
            using (var stream = new WICStream(imagingFactory, fileName, NativeFileAccess.Write))
            {
                using (var encoder = new JpegBitmapEncoder(imagingFactory))
                {
                    encoder.Initialize(stream);
                    using (var bitmapFrameEncode = new BitmapFrameEncode(encoder))
                    {
                        bitmapFrameEncode.Initialize();
                        bitmapFrameEncode.SetSize(wicBitmap.Size.Width, wicBitmap.Size.Height);

                        bitmapFrameEncode.WriteSource(wicBitmap);
                        bitmapFrameEncode.Commit();
                    }

                    //commit save the changes
                    encoder.Commit();
                }
            }
        }

        /// <summary>
        /// Converts frame 0 to 32bpp premultiplied BGRA, a format Direct2D render targets accept,
        /// and copies it into a Direct2D bitmap bound to renderTarget, so the WIC objects can be
        /// disposed.
        /// </summary>
        public static SharpDX.Direct2D1.Bitmap LoadBitmap(this RenderTarget renderTarget, Stream stream)
        {
            using (var decoder = new BitmapDecoder(DefaultImagingFactory, stream, DecodeOptions.CacheOnDemand))
            {
                using (var frame = decoder.GetFrame(0))
                {
                    using (var converter = new FormatConverter(DefaultImagingFactory))
                    {
                        converter.Initialize(frame, PixelFormat.Format32bppPBGRA);
                        return SharpDX.Direct2D1.Bitmap.FromWicBitmap(renderTarget, converter);
                    }

                }
            }
        }

        public static SharpDX.Direct2D1.Bitmap LoadBitmap(this RenderTarget renderTarget, string filePath)
        {
            return renderTarget.LoadBitmap(filePath, PixelFormat.Format32bppPBGRA);
        }

        public static SharpDX.Direct2D1.Bitmap LoadBitmap(this RenderTarget renderTarget, string filePath, Guid wicPixelFormat)
        {
            // Decodes straight from the path. wicPixelFormat must be a format renderTarget
            // accepts, or FromWicBitmap throws.
            using (var decoder = new BitmapDecoder(DefaultImagingFactory, filePath, DecodeOptions.CacheOnDemand))
            {
                using (var frame = decoder.GetFrame(0))
                {
                    using (var converter = new FormatConverter(DefaultImagingFactory))
                    {
                        converter.Initialize(frame, wicPixelFormat);
                        return SharpDX.Direct2D1.Bitmap.FromWicBitmap(renderTarget, converter);
                    }

                }
            }
        }
    }
}
