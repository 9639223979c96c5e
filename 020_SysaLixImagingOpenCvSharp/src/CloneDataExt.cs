using OpenCvSharp;

namespace SysaLix.Imaging.OpenCvSharp
{
    public static class CloneDataExt
    {
        /// <summary>
        /// Create BitmapData from Mat
        /// </summary>
        /// <param name="mat"></param>
        /// <param name="aligned"></param>
        /// <returns></returns>
        public static BitmapData CloneData(this Mat mat, bool aligned = true)
        {
            using var wrapped = mat.CreateAdapter();
            return wrapped.CloneData(aligned);
        }

        /// <summary>
        /// Create BitmapData from Mat
        /// </summary>
        /// <param name="mat"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="aligned"></param>
        /// <returns></returns>
        public static BitmapData CloneData(this Mat mat, int x, int y, int width, int height, bool aligned = true)
        {
            using var wrapped = mat.CreateAdapter();
            return wrapped.CloneData(x, y, width, height, aligned);
        }

        /// <summary>
        /// Create BitmapData from Mat
        /// </summary>
        /// <param name="mat"></param>
        /// <param name="rect"></param>
        /// <param name="aligned"></param>
        /// <returns></returns>
        public static BitmapData CloneData(this Mat mat, Rect rect, bool aligned = true)
        {
            using var wrapped = mat.CreateAdapter();
            return wrapped.CloneData(rect.X, rect.Y, rect.Width, rect.Height, aligned);
        }
    }
}
