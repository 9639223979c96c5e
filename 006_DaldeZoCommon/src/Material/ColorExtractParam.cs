/*
 * Holds tunable color-extraction settings with their defaults. Clone returns a separate copy made
 * by JsonHelper, and UpdateFrom fills this existing instance from another one, so references held
 * elsewhere keep seeing the updated values. Both go through JSON, so which properties carry over
 * depends on how each one serializes.
 */
using System.Drawing;
using SysaLix.Briterio.Utility;
using SysaLix.Imaging;
using Point = System.Drawing.Point;

namespace DaldeZo.Common.Material
{
    public class ColorExtractParam
    {
        public RGB_8U DisplayColor {get; set; }
        /// <summary>
        /// Gray is the default ColorType for a new instance and for properties absent from the
        /// source JSON when deserialized by Newtonsoft.
        /// </summary>
        public ColorType ColorType { get; set; } = ColorType.Gray;

        public byte ColorValue1 { get; set; } = 251;

        public byte ColorValue2 { get; set; } = 181;

        public byte ColorValue3 { get; set; } = 132;

        public byte ErrValue1 { get; set; } = 150;

        public byte ErrValue2 { get; set; } = 150;

        public byte ErrValue3 { get; set; } = 150;

        public float Gamma { get; set; } = 1f;
        /// <summary>
        /// 提取时最大亮度调整值
        /// 原理 假设某区域色调为30左右，那目标色区域只有170，差了100，调亮30，应该会明显增加亮斑出现
        /// 改了下，把所有relMask值置反，过一遍矩阵减反曝光的部分。
        /// 新效果如果是正常的过曝比如220，减30还有190,增加亮斑影响应该不大。
        /// 对于30左右的，会导致识别的色调范围变小，修正值过小会导致部分色调偏暗的问题识别不出来
        /// </summary>
        public int MaxBrightnessAdjust { get; set; } = 30;
        /// <summary>
        /// 时色调范围内的位置设黑
        /// </summary>
        public byte MiddleGrayValue { get; set; } = 40;
        /// <summary>
        /// 时色调范围内的位置设黑
        /// </summary>
        public byte GrayValue { get; set; } = 70;

        public int SelectedChannel { get; set; } = 2;

        public Point SamplePos { get; set; }

        public int BoardDarkness { get; set; }
        public int BoardBrightness { get; set; }

        public ColorExtractParam Clone()
        {
            // The copy comes from JsonHelper, so only state that survives JSON serialization is
            // carried into the new object.
            return JsonHelper.JsonClone(this);
        }

        public void UpdateFrom(ColorExtractParam colorSrc)
        {
            // This instance is modified in place, which is why it is used instead of replacing the
            // object with a Clone.
            JsonHelper.JsonPopulateObjectFrom(this, colorSrc);
        }
    }
}
