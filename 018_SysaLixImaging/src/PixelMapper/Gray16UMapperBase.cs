/*
 * Base class for mappers from 16-bit gray to color. MapperColor turns each pixel into a ratio
 * between Min and Max, clamps it to 0..1, and asks the subclass's GetColor for the color.
 */
namespace SysaLix.Imaging.PixelMapper.Gray16U
{
    /// <summary>
    /// Gray_16U 映射基类：把 [Min, Max] 内的灰度换算为 0..1 的比例交给 GetColor（范围外截断）
    /// </summary>
    public abstract class Gray16UMapperBase : MapperBase<Gray_16U>
    {
        public ushort Min { get; set; }
        public ushort Max { get; set; } = ushort.MaxValue;

        /// <summary>
        /// 反转比例；由子类在 GetColor 中读取
        /// </summary>
        public bool Inverse { get; set; }

        protected Gray16UMapperBase() { }

        protected Gray16UMapperBase(ushort min, ushort max)
        {
            Min = min;
            Max = max;
        }

        public abstract BGRA_8U GetColor(float ratio);

        public override void MapperColor(ref Gray_16U input, ref BGRA_8U output)
        {
            float range = Max - Min;
            // Example: with Min 1000 and Max 3000, gray 2000 gives 0.5, and gray 500 gives -0.25,
            // which is clamped to 0. If Max is not above Min, the ratio is 1 from Max upward and 0
            // below it.
            float ratio = range <= 0 ? (input.Gray >= Max ? 1f : 0f) : (input.Gray - Min) / range;
            if (ratio < 0) ratio = 0;
            else if (ratio > 1) ratio = 1;
            output = GetColor(ratio);
        }
    }
}
