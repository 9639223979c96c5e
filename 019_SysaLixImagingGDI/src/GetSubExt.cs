/*
 * Copies a region of a GDI+ bitmap into a new BitmapData of the region's size, copying only the
 * part that overlaps the image.
 */
using System.Drawing;

namespace SysaLix.Imaging.GDI
{
    public static class GetSubExt
    {
        /// <summary>
        /// For a 100x100 image and rect (-10, -5, 30, 20), dstx is 10 and dsty is 5, the overlap is
        /// (0, 0, 20, 15), and it lands at (10, 5) in the result.
        /// </summary>
        public static BitmapData GetSub(this Bitmap image, Rect rect)
        {
            var cloned = new BitmapData(rect.Width, rect.Height, image.GetFormat(), true);
            var r0 = new Rect(0, 0, image.Width, image.Height);
            var r1 = rect;
            int dstx = 0, dsty = 0;
            if (rect.X < r0.X) dstx = r0.X - rect.X;
            if (rect.Y < r0.Y) dsty = r0.Y - rect.Y;
            r1.Intersect(r0);
            if (r1.Width > 0 && r1.Height > 0)
            {
                image.CopyPixelsTo(cloned, r1, dstx, dsty);
            }
            return cloned;
        }
    }
}
