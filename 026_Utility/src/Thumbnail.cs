/*
 * Pairs a bitmap with an integer scale. Disposing it disposes that bitmap, which all copies of
 * this struct share, and skips a null Image.
 */
using System;
using SysaLix.Imaging;

namespace Utility
{
    internal struct Thumbnail : IDisposable
    {
        public int Scale { get; }

        public IBitmapData Image { get; }

        public Thumbnail(IBitmapData image, int scale)
        {
            Image = image;
            Scale = scale;
        }

        public void Dispose() { ((IDisposable)Image)?.Dispose(); }
    }
}
