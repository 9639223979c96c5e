/*
 * Keeps one image frame open, already converted to 32bpp premultiplied BGRA, and hands out
 * Direct2D bitmaps of it for each render target. The decoder, frame and converter live as long as
 * this object, since every bitmap is built from the converter on request. With caching on, one
 * bitmap per render target is reused until Dispose. With caching off, each call makes a new bitmap
 * that Detach disposes.
 */
using SharpDX.WIC;
using System;
using System.Collections.Generic;
using Bitmap = SharpDX.Direct2D1.Bitmap;
using BitmapDecoder = SharpDX.WIC.BitmapDecoder;
using System.Drawing;
using System.IO;

namespace SysaLix.EasyCanvas
{
    public class WICImageSource: IDisposable, IImageSource
    {
        public Size Size { get; }
        private readonly FormatConverter _converter;
        /// <summary>
        /// Keyed by the render target's native pointer, because a Direct2D bitmap belongs to the
        /// target it was created on.
        /// </summary>
        private readonly Dictionary<IntPtr, Bitmap> _cache;
        private readonly bool _useCache;
        private readonly BitmapDecoder _decoder;
        private readonly BitmapFrameDecode _decode;
        private readonly Stream _stream;

        public WICImageSource(Stream stream, bool useCache = true)
        {
            _stream = stream;
            _cache = new Dictionary<IntPtr, Bitmap>();
            _useCache = useCache;
            _decoder = new BitmapDecoder(WICHelper.DefaultImagingFactory, stream, DecodeOptions.CacheOnDemand);
            _decode = _decoder.GetFrame(0);
            _converter = new FormatConverter(WICHelper.DefaultImagingFactory);
            _converter.Initialize(_decode, PixelFormat.Format32bppPBGRA);
            this.Size = new Size(_converter.Size.Width, _converter.Size.Height);
        }

        public WICImageSource(string fileName, bool useCache = true)
        {
            _cache = new Dictionary<IntPtr, Bitmap>();
            _useCache = useCache;
            // Opened by file name, so _stream stays null and Dispose skips it.
            _decoder = new BitmapDecoder(WICHelper.DefaultImagingFactory, fileName, DecodeOptions.CacheOnDemand);
            _decode = _decoder.GetFrame(0);
            _converter = new FormatConverter(WICHelper.DefaultImagingFactory);
            _converter.Initialize(_decode, PixelFormat.Format32bppPBGRA);
            this.Size = new Size(_converter.Size.Width, _converter.Size.Height);
        }

        public Bitmap GetBitmap(SharpDX.Direct2D1.RenderTarget renderTarget)
        {
            if (!_useCache)
            {
                return SharpDX.Direct2D1.Bitmap.FromWicBitmap(renderTarget, _converter);
            }

            if (_cache.TryGetValue(renderTarget.NativePointer, out Bitmap bmp))
            {
                return bmp;
            }

            bmp = SharpDX.Direct2D1.Bitmap.FromWicBitmap(renderTarget, _converter);
            _cache.Add(renderTarget.NativePointer, bmp);
            return bmp;
        }

        /// <summary>
        /// Pairs with GetBitmap. Cached bitmaps are owned here and freed in Dispose, so only
        /// uncached ones are released now.
        /// </summary>
        public void Detach(Bitmap bmp)
        {
            if (!_useCache)
            {
                bmp?.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Does the same work whether disposing is true or false. It also disposes the stream given
        /// to the constructor, so passing a stream hands over its ownership.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            _converter?.Dispose();
            _decode?.Dispose();
            _decoder?.Dispose();

            foreach (var item in _cache.Values)
            {
                item?.Dispose();
            }
            _cache.Clear();
            _stream?.Dispose();
        }
    }
}
