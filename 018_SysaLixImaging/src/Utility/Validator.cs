using SysaLix.Imaging.Exceptions;

namespace SysaLix.Imaging.Utility
{
    public static class Validator
    {
        /// <summary>
        /// 检查 (x, y, checkWidth, checkHeight) 区域是否完全在 width x height 的图像内，否则抛出 OutOfSizeException
        /// </summary>
        public static void Check(int width, int height, int x, int y, int checkWidth, int checkHeight)
        {
            if (x < 0 || y < 0 || checkWidth < 0 || checkHeight < 0
                || (long)x + checkWidth > width || (long)y + checkHeight > height)
                throw new OutOfSizeException($"Rect({x},{y},{checkWidth},{checkHeight}) is out of image {width}x{height}");
        }
    }
}
