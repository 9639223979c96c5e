/*
 * Colours a theme supplies: main background, its border and second shade, foreground colours and
 * theme colour.
 */
namespace SysaLix.Briterio.Theme
{
    using System.Drawing;

    public interface IColorTable
    {
        Color MainBackgroundColor { get; }

        Color MainBackgroundBorderColor { get; }

        Color MainForeColor { get; }

        Color MainForeColor2 { get; }

        Color MainBackgroundColor2 { get; }

        Color MainThemeColor { get; }
    }
}
