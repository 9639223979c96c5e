/*
 * Copies a rectangle out of an image into a new aligned BitmapData of the rectangle's size, and
 * accepts rectangles that stick out of the image.
 */
using System.Linq;
using SysaLix.Imaging.Generics;

namespace SysaLix.Imaging
{
    public static class GetSubExt
    {
        /// <summary>
        /// 获取原图的子图 (出界部分保持空白)
        /// </summary>
        /// <param name="image">原图对象</param>
        /// <param name="rect">子图矩形（可部分出界）</param>
        /// <returns>子图的副本</returns>
        public static BitmapData GetSub(this IBitmapSource image, Rect rect)
        {
            //需要判断是否超出边界
            BitmapData data = new BitmapData(rect.Width, rect.Height, image.PixelFormat, true);
            var imageRect = image.GetRect();
            Rect copyRect = rect;

            int dstX = 0, dstY = 0;

            if (rect.X < imageRect.X)
            {
                // A left overhang shifts the copy right in the output: rect.X = -10 gives dstX =
                // 10.
                dstX = imageRect.X - rect.X;
            }

            if (rect.Y < imageRect.Y)
            {
                dstY = imageRect.Y - rect.Y;
            }

            // copyRect is cut down to its overlap with the image. If there is no overlap, nothing
            // is copied and the output keeps its allocated contents.
            copyRect.Intersect(imageRect);

            if (copyRect.Width > 0 && copyRect.Height > 0)
                image.CopyPixelsTo(data, copyRect, dstX, dstY);

            return data;
        }
    }
}
