/*
 * Bridges the library's bitmap interfaces and GDI+ bitmaps. Adapters lock a Bitmap's pixels and
 * expose them as IBitmapData, so copies between the two sides run through CopyPixelsTo. ToBitmap
 * copies pixels into a new bitmap, while AsBitmap builds a bitmap over the caller's own memory. An
 * 8-bit gray bitmap gets its gray palette before any adapter locks it, and each adapter is
 * disposed before the bitmap is returned, so callers receive unlocked bitmaps.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using SysaLix.Imaging.Exceptions;
using PixelFormat = System.Drawing.Imaging.PixelFormat;

namespace SysaLix.Imaging.GDI
{
    public static class BitmapHelper
    {
        public static GDIBitmapAdapter CreateAdapter(this Bitmap bmp) => new GDIBitmapAdapter(bmp);
        public static GDIBitmapAdapter2 CreateAdapter(this System.Drawing.Imaging.BitmapData bmp) => new GDIBitmapAdapter2(bmp);
        
        public static Size GetSize(this IBitmapSource src) => new Size(src.Width, src.Height);
        public static Rectangle GetRectangle(this IBitmapSource src) => new Rectangle(0, 0, src.Width, src.Height);
        public static Rect ToRect(this Rectangle rect) => new Rect(rect.X, rect.Y, rect.Width, rect.Height);

        /// <summary>
        /// Both bitmaps stay locked only while src's pixels are written into dst.
        /// </summary>
        public static void UpdateFrom(this Bitmap dst, Bitmap src)
        {
            using (var dstAdapter = dst.CreateAdapter())
            using (var srcAdapter = src.CreateAdapter())
            {
                srcAdapter.CopyPixelsTo(dstAdapter);
            }
        }

        /// <summary>
        /// Copies source into a new bitmap of the same size and GDI+ format; if any step throws,
        /// the bitmap is disposed before the exception goes on, so nothing leaks.
        /// </summary>
        public static Bitmap ToBitmap(this IBitmapSource source)
        {
            var bitmap = new Bitmap(source.Width, source.Height, source.GetGDIFormat());
            try
            {
                // The palette must be set here, before the adapter locks the bitmap.
                if (bitmap.PixelFormat == PixelFormat.Format8bppIndexed)
                    bitmap.SetGray8ColorPalette();
                using (var adapter = bitmap.CreateAdapter())
                {
                    source.CopyPixelsTo(adapter);
                    // Returning inside the using disposes the adapter first, so the caller gets an
                    // unlocked bitmap.
                    return bitmap;
                }
            }
            catch
            {
                bitmap.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Produces an independent copy: the source is locked while its pixels go into a new bitmap
        /// through ToBitmap, and the copy shares no memory with it.
        /// </summary>
        public static Bitmap CloneBitmap(this Bitmap source)
        {
            using (var adapter = source.CreateAdapter())
                return adapter.ToBitmap();
        }

        /// <summary>
        /// Any exception, such as NotSupportedException from the adapter for an unsupported format,
        /// becomes false with a null bitmap.
        /// </summary>
        public static bool TryCloneBitmap(this Bitmap source, out Bitmap bitmap)
        {
            try
            {
                bitmap = source.CloneBitmap();
                return true;
            }
            catch
            {
                bitmap = null;
                return false;
            }
        }

        /// <summary>
        /// The new bitmap takes rect's size, and the part of source inside rect is copied into it.
        /// </summary>
        public static Bitmap ToBitmap(this IBitmapSource source, Rectangle rect)
        {
            var bitmap = new Bitmap(rect.Width, rect.Height, source.GetGDIFormat());
            try
            {
                if (bitmap.PixelFormat == PixelFormat.Format8bppIndexed)
                    bitmap.SetGray8ColorPalette();
                using (var adapter = bitmap.CreateAdapter())
                {
                    source.CopyPixelsTo(adapter, rect.ToRect());
                    return bitmap;
                }
            }
            catch
            {
                bitmap.Dispose();
                throw;
            }
        }

        /// <summary>
        /// libgdiplus (Mono) reads a caller's 24-bit buffer as 32-bit pixels, so there a 24-bit image is
        /// copied into a bitmap of its own instead of shared.
        /// </summary>
        private static readonly bool ReadsCallers24BitAs32Bit = Type.GetType("Mono.Runtime") != null;

        /// <summary>
        /// The bitmap shares the source memory, so the source must outlive it and writes go both
        /// ways (except for a 24-bit image under Mono, see above).
        /// </summary>
        public static unsafe Bitmap AsBitmap(this IBitmapData source)
        {
            // GDI+ builds a bitmap over caller memory only when the stride is a multiple of 4, so
            // unaligned data is refused here.
            if (!source.IsAligned()) throw new ImageException("Stride is not 4 byte aligned.");
            if (ReadsCallers24BitAs32Bit && source.GetGDIFormat() == PixelFormat.Format24bppRgb) return source.ToBitmap();
            var bitmap = new Bitmap(source.Width, source.Height, source.Stride, source.GetGDIFormat(), source.Scan0);
            try
            {
                // Only the bitmap's palette changes; the shared pixel bytes are left as they are.
                if (bitmap.PixelFormat == PixelFormat.Format8bppIndexed)
                    bitmap.SetGray8ColorPalette();
                return bitmap;
            }
            catch
            {
                bitmap.Dispose();
                throw;
            }
        }
        
        /// <summary>
        /// The bitmap covers only rect: its first pixel is the source pixel at rect's corner and it
        /// keeps the source stride, so its row y is source row rect.Y + y.
        /// </summary>
        public static unsafe Bitmap AsBitmap(this IBitmapData source, Rectangle rect)
        {
            if (!source.IsAligned()) throw new ImageException("Stride is not 4 byte aligned.");
            if (ReadsCallers24BitAs32Bit && source.GetGDIFormat() == PixelFormat.Format24bppRgb) return source.ToBitmap(rect);
            var scan0 = new IntPtr(source.GetPixelPointer(rect.X, rect.Y));
            var bitmap = new Bitmap(rect.Width, rect.Height, source.Stride, source.GetGDIFormat(), scan0);
            try
            {
                if (bitmap.PixelFormat == PixelFormat.Format8bppIndexed)
                    bitmap.SetGray8ColorPalette();
                return bitmap;
            }
            catch
            {
                bitmap.Dispose();
                throw;
            }
        }

        /// <summary>
        /// The adapter keeps bmp locked only while action runs and unlocks it even if action
        /// throws, so the IBitmapData must not be kept after action returns.
        /// </summary>
        public static void Lock(this Bitmap bmp, Action<IBitmapData> action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));

            using (var adapter = bmp.CreateAdapter())
            {
                action(adapter);
            }
        }
        
        /// <summary>
        /// The decoded image is copied into a BitmapData so that the file stream and the GDI+ image
        /// can both be closed before returning; formats outside the four supported ones make the
        /// adapter throw NotSupportedException.
        /// </summary>
        public static BitmapData LoadBitmapData(string file)
        {
            // FileShare.Read lets other readers open the file at the same time.
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (var img = (Bitmap) Image.FromStream(stream))
                {
                    return img.CloneData();
                }
            }
        }

        /// <summary>
        /// Decodes the file and copies it into a new bitmap, which, unlike the image from
        /// Image.FromStream, does not need the stream to stay open.
        /// </summary>
        public static Bitmap LoadBitmap(string file)
        {
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (var img = (Bitmap) Image.FromStream(stream))
                {
                    using (var adapter = img.CreateAdapter())
                    {
                        return adapter.ToBitmap();
                    }
                }
            }
        }

        /// <summary>
        /// One BGRA_8U per palette entry, in palette order.
        /// </summary>
        public static BGRA_8U[] GetPalette(this Bitmap bmp)
        {
            var arr = new BGRA_8U[bmp.Palette.Entries.Length];
            for (int i = 0; i < bmp.Palette.Entries.Length; i++)
            {
                arr[i] = bmp.Palette.Entries[i].ToBGRA_8U();
            }

            return arr;
        }

        [Obsolete("Use GetRectangle Instead")]
        public static Rectangle GetGDIRect(this IBitmapSource src) => new Rectangle(0, 0, src.Width, src.Height);

        /// <summary>
        /// Same steps as ToBitmap(IBitmapSource).
        /// </summary>
        [Obsolete("Use ToBitmap Instead")]
        public static Bitmap ToGDIBitmap(this IBitmapSource source)
        {
            var bitmap = new Bitmap(source.Width, source.Height, source.GetGDIFormat());
            try
            {
                if (bitmap.PixelFormat == PixelFormat.Format8bppIndexed)
                    bitmap.SetGray8ColorPalette();
                using (var adapter = bitmap.CreateAdapter())
                {
                    source.CopyPixelsTo(adapter);
                    return bitmap;
                }
            }
            catch
            {
                bitmap.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Same steps as ToBitmap(IBitmapSource, Rectangle).
        /// </summary>
        [Obsolete("Use ToBitmap Instead")]
        public static Bitmap ToGDIBitmap(this IBitmapSource source, Rectangle rect)
        {
            var bitmap = new Bitmap(rect.Width, rect.Height, source.GetGDIFormat());
            try
            {
                if (bitmap.PixelFormat == PixelFormat.Format8bppIndexed)
                    bitmap.SetGray8ColorPalette();
                using (var adapter = bitmap.CreateAdapter())
                {
                    source.CopyPixelsTo(adapter, rect.ToRect());
                    return bitmap;
                }
            }
            catch
            {
                bitmap.Dispose();
                throw;
            }
        }
    }
}
