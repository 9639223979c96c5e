/*
 * Colours 16-bit gray values by turning a 0–1 ratio into a fully saturated, full-brightness hue.
 */
using SysaLix.Imaging.Color;

namespace SysaLix.Imaging.PixelMapper.Gray16U
{
    public sealed class HueMapper : Gray16UMapperBase
    {
        public float MinHue { get; set; }

        public float MaxHue { get; set; } = 0.8f;

        public HueMapper() { }

        public HueMapper(ushort min, ushort max) : base(min, max) { }

        public override BGRA_8U GetColor(float ratio)
        {
            if (Inverse)
            {
                ratio = 1f - ratio;
            }
            // Inversion happens before scaling into the hue range. With the defaults 0 and 0.8,
            // ratio 0.25 becomes 0.75 after inversion and then hue 0.6.
            ratio = MinHue + ratio * (MaxHue - MinHue);
            return HSBHelper.HSBtoRGB(ratio, 1f, 1f);
        }
    }
}
