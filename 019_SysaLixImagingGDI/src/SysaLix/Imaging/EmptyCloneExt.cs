/*
 * Creates a new BitmapData in a GDI+ image's pixel format without copying any pixels, sized like
 * the source, to a given width and height, or to a rectangle's size.
 */
using System.Drawing;
using FormatOperations = SysaLix.Imaging.GDI.FormatOperations;

namespace SysaLix.Imaging
{
    public static class EmptyCloneExt
    {
        public static BitmapData EmptyClone(this Bitmap source, bool aligned = true)
        {
            // The format comes from FormatOperations.GetFormat, so an unsupported GDI+ format is
            // passed on as NotSupported.
            return new BitmapData(source.Width, source.Height, FormatOperations.GetFormat(source), aligned);
        }
        public static BitmapData EmptyClone(this Bitmap source, int width, int height, bool aligned = true)
        {
            return new BitmapData(width, height, FormatOperations.GetFormat(source), aligned);
        }
        /// <summary>
        /// Only srcRect's width and height are used; its position is ignored.
        /// </summary>
        public static BitmapData EmptyClone(this Bitmap source, Rect srcRect, bool aligned = true)
        {
            return new BitmapData(srcRect.Width, srcRect.Height, FormatOperations.GetFormat(source), aligned);
        }

        /// <summary>
        /// The same for data the caller has locked; the locked data is read only for its size and
        /// format.
        /// </summary>
        public static BitmapData EmptyClone(this System.Drawing.Imaging.BitmapData source, bool aligned = true)
        {
            return new BitmapData(source.Width, source.Height, FormatOperations.GetFormat(source), aligned);
        }

        public static BitmapData EmptyClone(this System.Drawing.Imaging.BitmapData source, int width, int height, bool aligned = true)
        {
            return new BitmapData(width, height, FormatOperations.GetFormat(source), aligned);
        }
        public static BitmapData EmptyClone(this System.Drawing.Imaging.BitmapData source, Rect srcRect, bool aligned = true)
        {
            return new BitmapData(srcRect.Width, srcRect.Height, FormatOperations.GetFormat(source), aligned);
        }
    }
}
