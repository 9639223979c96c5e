using SysaLix.Imaging.Utility;

namespace SysaLix.Imaging.Transform
{
    public static class Processor
    {
        /// <summary>
        /// 把图像 (x, y, width, height) 区域的像素全部设为 value（sizeof(TPixel) 须等于每像素字节数）
        /// </summary>
        public static unsafe void Fill<TPixel>(IBitmapData data, int x, int y, int width, int height, TPixel value)
            where TPixel : unmanaged, IPixel
        {
            if (sizeof(TPixel) != data.BytesPerPixel)
                throw new System.InvalidOperationException("Fill<TPixel> -> sizeof(TPixel) != data.BytesPerPixel");
            Validator.Check(data.Width, data.Height, x, y, width, height);
            for (int i = 0; i < height; i++)
                FormatHelper.GetSpan<TPixel>(data.Scan0, data.Stride, x, y + i, width).Fill(value);
        }
    }
}
