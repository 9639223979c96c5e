/*
 * Holds a private pixel buffer that mirrors a rectangle of an IBitmapSource anchored at SrcX/SrcY,
 * and exposes that buffer as bitmap data. The buffer is sized width by height in the source's
 * pixel format. UpdateFromSource pulls the source rectangle into it. UpdateToSource pushes it
 * back, but only when the source is an IMutableBitmapSource. The CacheData extensions build a
 * cache that is filled at once.
 */
using System;

namespace SysaLix.Imaging
{
    /// <summary>
    /// 提供直接可以使用的位图数据缓冲
    /// </summary>
    public sealed class BitmapDataCache : ICache, IBitmapData, IBitmapSource, IDisposable
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="source"></param>
        /// <param name="srcRect"></param>
        /// <param name="copyType"></param>
        /// <param name="aligned"></param>
        public BitmapDataCache(IBitmapSource source, Rect srcRect, CopyType copyType = CopyType.Copy, bool aligned = true) : this(source, srcRect.X, srcRect.Y, srcRect.Width,
            srcRect.Height, copyType, aligned)
        {
        }

        public BitmapDataCache(IBitmapSource source, int srcX, int srcY, int width, int height,
            CopyType copyType = CopyType.Copy, bool aligned = true)
        {
            // The buffer takes its pixel format from the source, so copies in either direction
            // need no conversion. SrcX, SrcY and Source are all assigned before UpdateFromSource
            // below runs, because it reads them.
            _bitmapDataCore = new BitmapData(width, height, source.PixelFormat, aligned);
            SrcX = srcX;
            SrcY = srcY;
            Source = source;
            // Any other copy type leaves the buffer as BitmapData allocated it until
            // UpdateFromSource is called.
            if (copyType == CopyType.Copy)
                UpdateFromSource();
        }

        /// <summary>
        /// Covers the whole source: a 640×480 source gives a 640×480 buffer read from (0,0).
        /// </summary>
        public BitmapDataCache(IBitmapSource source, CopyType copyType = CopyType.Copy, bool aligned = true) : this(
            source, 0, 0, source.Width, source.Height, copyType, aligned)
        {
        }

        public IBitmapSource Source { get; }
        public int SrcX { get; }
        public int SrcY { get; }

        #region 实现
        /// <summary>
        /// These members forward to the owned buffer, not to Source, so reads see the pixels last
        /// pulled in.
        /// </summary>
        public IntPtr Scan0 => _bitmapDataCore.Scan0;
        public int Width => _bitmapDataCore.Width;
        public int Height => _bitmapDataCore.Height;
        public int Stride => _bitmapDataCore.Stride;
        public PixelFormatInfo PixelFormat => _bitmapDataCore.PixelFormat;
        public bool IsDisposed => _bitmapDataCore.IsDisposed;
        public int BytesPerPixel => _bitmapDataCore.BytesPerPixel;
        #endregion

        public void CopyPixelsTo(Rect thisRect, CopyDst target)
        {
            _bitmapDataCore.CopyPixelsTo(thisRect, target);
        }

        public void UpdateFromSource()
        {
            // Reads the source rectangle at (SrcX, SrcY) with the buffer's own size, overwriting
            // the buffer's contents.
            Source.CopyPixelsTo(_bitmapDataCore, new Rect(SrcX, SrcY, Width, Height));
        }

        public void UpdateToSource()
        {
            // Writes the buffer back to the same rectangle it was read from. A source that is not
            // mutable throws NotSupportedException instead.
            if (Source is IMutableBitmapSource mutableBitmapSource)
                mutableBitmapSource.UpdateFrom(this, new Rect(SrcX, SrcY, Width, Height));
            else
                throw new NotSupportedException("Source is not implement IMutableBitmapSource interface.");
        }

        public void Dispose()
        {
            // Only the owned buffer is released; Source is not disposed.
            _bitmapDataCore?.Dispose();
        }

        #region Private Fields
        private readonly BitmapData _bitmapDataCore;
        #endregion
    }


    public static class BitmapDataCacheExt
    {
        /// <summary>
        /// Every CacheData overload passes CopyType.Copy, so the returned cache already holds the
        /// source pixels.
        /// </summary>
        public static BitmapDataCache CacheData(this IBitmapData source, bool aligned = true)
        {
            return new BitmapDataCache(source, CopyType.Copy, aligned);
        }

        public static BitmapDataCache CacheData(this IBitmapData source, int srcX, int srcY, int width, int height,
            bool aligned = true)
        {
            return new BitmapDataCache(source, srcX, srcY, width, height, CopyType.Copy, aligned);
        }

        public static BitmapDataCache CacheData(this IBitmapData source, Rect srcRect, bool aligned = true)
        {
            return new BitmapDataCache(source, srcRect.X, srcRect.Y, srcRect.Width, srcRect.Height, CopyType.Copy, aligned);
        }
    }
}
