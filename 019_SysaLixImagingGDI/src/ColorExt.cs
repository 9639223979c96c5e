/*
 * Converts between System.Drawing.Color and the library's 8-bit pixel structs, copying channels by
 * name.
 */
using System.Drawing;

namespace SysaLix.Imaging.GDI
{
    using Color = System.Drawing.Color;

    public static class ColorExt
    {
        public static ARGB_8U ToARGB_8U(this Color color)
        {
            return new ARGB_8U {A = color.A, B = color.B, G = color.G, R = color.R};
        }

        public static BGRA_8U ToBGRA_8U(this Color color)
        {
            return new BGRA_8U {A = color.A, B = color.B, G = color.G, R = color.R};
        }

        /// <summary>
        /// Alpha is dropped.
        /// </summary>
        public static RGB_8U ToRGB_8U(this Color color)
        {
            return new RGB_8U {B = color.B, G = color.G, R = color.R};
        }

        public static Gray_8U ToGray_8U(this Color color)
        {
            // Weights are 0.299 R, 0.587 G and 0.114 B; pure red (255, 0, 0) gives 76.245, which
            // the cast truncates to 76.
            return new Gray_8U {Gray = (byte) (0.114f * color.B + 0.587f * color.G + 0.299f * color.R)};
        }

        public static Color ToColor(this ARGB_8U color)
        {
            return Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        /// <summary>
        /// Pixels without alpha come back fully opaque, with alpha 255.
        /// </summary>
        public static Color ToColor(this RGB_8U color)
        {
            return Color.FromArgb(255, color.R, color.G, color.B);
        }

        public static Color ToColor(this Gray_8U color)
        {
            return Color.FromArgb(255, color.Gray, color.Gray, color.Gray);
        }
    }
}
