/*
 * Builds a rectangle around an image's center: a 1x1 rectangle at (Width / 2, Height / 2) is grown
 * by width and height on each side, so a 100x80 image with (10, 5) gives (40, 35, 21, 11).
 */
using System.Drawing;

namespace SysaLix.Imaging.GDI
{
    public static class RectangleExt
    {
        public static Rectangle GetCenterRect(this IBitmapSource bmpSource, int width, int height)
        {
            var rect = new Rectangle(bmpSource.Width / 2, bmpSource.Height / 2, 1, 1);
            rect.Inflate(width, height);
            return rect;
        }
    }
}
