namespace SysaLix.Imaging
{
    /// <summary>
    /// 为矩形处理提供一些扩展方法
    /// </summary>
    public static class RectExt
    {
        /// <summary>
        /// 获取图像基础数据块对象的矩形范围信息（基准为0,0）
        /// </summary>
        /// <param name="src">源图像对象</param>
        /// <returns>矩形对象</returns>
        public static Rect GetRect(this IBitmapSource src)
        {
            // Always starts at 0,0, whatever the image's placement.
            return new Rect(0, 0, src.Width, src.Height);
        }

        /// <summary>
        /// 将指定的矩形区域按指定的数量拆分为数块
        /// </summary>
        /// <param name="rect">源矩形区域</param>
        /// <param name="count">拆分的数量</param>
        /// <returns>拆分后的矩形数组</returns>
        public static Rect[] GetRects(Rect rect, int count)
        {
            // A count below 2, including 0 or a negative count, returns the whole rect.
            if (count < 2)
            {
                return new Rect[] { rect };
            }

            // Whole-number division; the last strip takes the leftover rows. For example, 10 rows
            // split 3 ways gives 3, 3 and 4.
            int height = rect.Height / count;
            int lastHeight = rect.Height - height * (count - 1);
            Rect[] result = new Rect[count];
            for (int i = 0; i < count; i++)
            {
                // Strips start at rect.X and rect.Y, so the offsets of the input are
                // kept.
                int y = rect.Y + height * i;
                if (i == count - 1)
                {
                    result[i] = new Rect(rect.X, y, rect.Width, lastHeight);
                }
                else
                {
                    result[i] = new Rect(rect.X, y, rect.Width, height);
                }
            }

            return result;
        }
    }
}
