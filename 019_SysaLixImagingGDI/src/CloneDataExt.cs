/*
 * Copies GDI+ bitmap pixels into the library's BitmapData, saves library images to BMP or other
 * files, gives 8-bit bitmaps a gray palette, and lets CopyPixelsTo take a System.Drawing
 * Rectangle. Every bitmap access goes through a GDIBitmapAdapter that locks the bitmap and is
 * disposed before the bitmap is saved or its palette changes.
 */
using System.Drawing;
using System.Drawing.Imaging;
using SysaLix.Imaging.Files;
using FormatOperations = SysaLix.Imaging.GDI.FormatOperations;

namespace SysaLix.Imaging.GDI
{
    using Color = System.Drawing.Color;

    public static class CloneDataExt
    {
        /// <summary>
        /// The whole bitmap stays locked while the copy runs, also for the sub-region overloads
        /// below; aligned is passed on to the library's clone.
        /// </summary>
        public static BitmapData CloneData(this Bitmap source, bool aligned = true)
        {
            using (var image = new GDIBitmapAdapter(source))
                return image.CloneData(aligned);
        }

        public static BitmapData CloneData(this Bitmap source, int srcX, int srcY, int width, int height,
            bool aligned = true)
        {
            using (var image = new GDIBitmapAdapter(source))
                return image.CloneData(srcX, srcY, width, height, aligned);
        }

        public static BitmapData CloneData(this Bitmap source, Rect srcRect, bool aligned = true)
        {
            using (var image = new GDIBitmapAdapter(source))
                return image.CloneData(srcRect, aligned);
        }

        public static BitmapData CloneData(this Bitmap source, Rectangle srcRect, bool aligned = true)
        {
            using (var image = new GDIBitmapAdapter(source))
                return image.CloneData(new Rect(srcRect.X, srcRect.Y, srcRect.Width, srcRect.Height), aligned);
        }

        /// <summary>
        /// These four formats are written by BitmapFile, which creates the file in the image's own
        /// format; the rest go through a GDI+ bitmap saved as BMP.
        /// </summary>
        public static void SaveToBitmapFile(this IBitmapSource image, string file)
        {
            switch ((KnownFormat)image.PixelFormat)
            {
                case KnownFormat.Gray_8U:
                case KnownFormat.Gray_16U:
                case KnownFormat.RGB_8U:
                case KnownFormat.ARGB_8U:
                    using (var dst = BitmapFile.CreateFile(file, image.Width, image.Height, image.PixelFormat))
                        image.CopyPixelsTo(dst);
                    break;
                default:
                    image.SaveToImageFile(file, ImageFormat.Bmp);
                    break;
            }
        }

        public static void SaveToPngFile(this IBitmapSource image, string file)
            => image.SaveToImageFile(file, ImageFormat.Png);

        public static void SaveToImageFile(this IBitmapSource image, string file, ImageFormat format)
        {
            // The bitmap gets the GDI+ format that GetGDIFormat gives for the image's format.
            using (var bmp = new Bitmap(image.Width, image.Height, image.GetGDIFormat()))
            {
                using (var dst = new GDIBitmapAdapter(bmp))
                {
                    image.CopyPixelsTo(dst);
                }

                // The palette is set and the bitmap saved once the adapter has unlocked it: GDI+
                // refuses both on a locked bitmap. The palette only affects how the saved file
                // shows colors.
                if (bmp.PixelFormat == PixelFormat.Format8bppIndexed)
                    bmp.SetGray8ColorPalette();
                bmp.Save(file, format);
            }
        }

        /// <summary>
        /// Maps index i to gray (i, i, i), so a pixel byte of 200 shows as gray 200; bitmaps in
        /// other formats are left alone.
        /// </summary>
        public static void SetGray8ColorPalette(this Bitmap bmp)
        {
            if (bmp.PixelFormat != PixelFormat.Format8bppIndexed) return;
            // Palette returns a copy, so the entries are edited on it and assigned back below.
            var pal = bmp.Palette;
            for (int i = 0; i < pal.Entries.Length; i++)
            {
                pal.Entries[i] = Color.FromArgb(i, i, i);
            }

            bmp.Palette = pal;
        }

        /// <summary>
        /// Converts the Rectangle to the library's Rect; in the next overload dstX and dstY place
        /// the copied region in target.
        /// </summary>
        public static void CopyPixelsTo(this IBitmapData bitmapSource, IBitmapData target, Rectangle srcRect)
        {
            bitmapSource.CopyPixelsTo(target, new Rect(srcRect.X, srcRect.Y, srcRect.Width, srcRect.Height));
        }

        public static void CopyPixelsTo(this IBitmapData bitmapSource, IBitmapData target, Rectangle srcRect, int dstX,
            int dstY)
        {
            bitmapSource.CopyPixelsTo(target, new Rect(srcRect.X, srcRect.Y, srcRect.Width, srcRect.Height), dstX, dstY);
        }
    }
}
