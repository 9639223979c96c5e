/*
 * Converts a hue, saturation and brightness triple into an opaque BGRA_8U colour with the
 * six-sector HSB formula, then rounds and clamps each channel to a byte.
 */
using System;

namespace SysaLix.Imaging.Color
{
    public static class HSBHelper
    {
        /// <summary>
        /// 色相、饱和度、亮度（均为 0..1，色相 1 回到红色）转为不透明的 BGRA 颜色
        /// </summary>
        public static BGRA_8U HSBtoRGB(float hue, float saturation, float brightness)
        {
            float r = brightness, g = brightness, b = brightness;
            if (saturation > 0)
            {
                // Only the fractional part of hue is kept, so 1.25 and 0.25 give the same colour;
                // hue 0.25 gives h 1.5, sector 1 and f 0.5.
                float h = (hue - (float)Math.Floor(hue)) * 6f;
                int sector = (int)Math.Floor(h);
                float f = h - sector;
                float p = brightness * (1f - saturation);
                float q = brightness * (1f - saturation * f);
                float t = brightness * (1f - saturation * (1f - f));
                switch (sector)
                {
                    case 0: r = brightness; g = t; b = p; break;
                    case 1: r = q; g = brightness; b = p; break;
                    case 2: r = p; g = brightness; b = t; break;
                    case 3: r = p; g = q; b = brightness; break;
                    case 4: r = t; g = p; b = brightness; break;
                    default: r = brightness; g = p; b = q; break;
                }
            }
            return new BGRA_8U(ToByte(b), ToByte(g), ToByte(r), 255);
        }

        /// <summary>
        /// Rounds half up and clamps to 0..255; brightness 0.5 gives 127.5 + 0.5 = 128.
        /// </summary>
        private static byte ToByte(float v) => (byte)Math.Max(0, Math.Min(255, (int)(v * 255f + 0.5f)));
    }
}
