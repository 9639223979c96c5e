/*
 * Checks that rectangles lie inside an image's bounds, edges included.
 */
using System.Drawing;
using System.Linq;

namespace SysaLix.Imaging.GDI
{
    public static class Validator
    {
        /// <summary>
        /// Returns false for a null or disposed image and true when no rectangles are given;
        /// otherwise, on a 100x50 image, (90, 0, 10, 10) passes and (90, 0, 11, 10) fails, since
        /// its right edge 101 is past 100.
        /// </summary>
        public static bool CheckRectangles(this IBitmapData bitmapData, params Rectangle[] rectangles)
        {
            if (bitmapData == null || bitmapData.IsDisposed) return false;
            if (rectangles == null || rectangles.Length < 1) return true;
            var rectSrc = new Rectangle(0, 0, bitmapData.Width, bitmapData.Height);
            return rectangles.All(d => rectSrc.Contains(d));
        }
    }
}
