/*
 * Holds a fill color and a fill type; Clone returns a new instance with the same two values.
 */
using System.Drawing;

namespace SysaLix.EasyCanvas.Style
{
    public class FillStyle
    {
        public Color Color { get; set; }
        public FillType FillType { get; set; }

        public FillStyle Clone()
        {
            return new FillStyle()
            {
                FillType = FillType,
                Color = Color
            };
        }
    }
}
