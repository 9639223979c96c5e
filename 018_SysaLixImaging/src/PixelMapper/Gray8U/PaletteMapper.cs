/*
 * Maps 8-bit gray pixels to colors, either by palette lookup or as a mask overlay.
 */
using System;

namespace SysaLix.Imaging.PixelMapper.Gray8U
{
    /// <summary>
    /// 按 256 色调色板把 Gray_8U 映射为颜色
    /// </summary>
    public class PaletteMapper : MapperBase<Gray_8U>
    {
        public BGRA_8U[] Palette { get; }

        public PaletteMapper(BGRA_8U[] palette)
        {
            // Requiring at least 256 entries means every byte value is a valid index.
            if (palette == null || palette.Length < 256)
                throw new ArgumentException("Palette size < 256", nameof(palette));
            // The array is kept by reference, so later changes to it change the mapping.
            Palette = palette;
        }

        public override void MapperColor(ref Gray_8U input, ref BGRA_8U output)
        {
            output = Palette[input.Gray];
        }
    }

    /// <summary>
    /// 掩码叠加：非 0 像素显示为 MaskColor，0 像素透明
    /// </summary>
    public class MaskMapper : MapperBase<Gray_8U>
    {
        public BGRA_8U MaskColor { get; set; }

        public override void MapperColor(ref Gray_8U input, ref BGRA_8U output)
        {
            // default is the color with every field zero.
            output = input.Gray != 0 ? MaskColor : default;
        }
    }
}
