/*
 * Light color table for IColorTable with fixed getter-only colors: white backgrounds, black text,
 * gray secondary text and an orange-red theme accent.
 */
namespace SysaLix.Briterio.Theme
{
    using System.Drawing;

    public class ThemeLight : IColorTable
    {
        public Color MainBackgroundColor { get; } = Color.White;

        public Color MainBackgroundBorderColor { get; } = Color.Gainsboro;

        public Color MainForeColor { get; } = Color.Black;

        /// <summary>
        /// Equal RGB channels of 128 give a mid gray.
        /// </summary>
        public Color MainForeColor2 { get; } = Color.FromArgb(128, 128, 128);

        public Color MainBackgroundColor2 { get; } = Color.White;

        public Color MainThemeColor { get; } = Color.OrangeRed;
    }
}
