/*
 * Describes an outline: color, line style, width and a dash pattern that is read only for custom
 * line styles. The defaults are a 1-unit solid black line with dashes {5, 4}.
 */
using System.Drawing;
using System.Linq;

namespace SysaLix.EasyCanvas.Style
{
    public class StrokeLineStyle
    {
        public StrokeLineStyle()
        {
            StrokeWidth = 1.0f;
            Color = Color.Black;
            LineStyle = LineStyle.Solid;
            DashData = [5.0f,4.0f];
        }

        public Color Color { get; set; }
        public LineStyle LineStyle { get; set; }
        public float StrokeWidth { get; set; }

        /// <summary>
        /// 自定义LineStyle时
        /// </summary>
        public float[] DashData { get; set; }

        /// <summary>
        /// DashData is copied with ToArray so the clone never shares the array; a null DashData
        /// makes Clone throw.
        /// </summary>
        public StrokeLineStyle Clone()
        {
            return new StrokeLineStyle()
            {
                StrokeWidth = StrokeWidth,
                Color = Color,
                LineStyle = LineStyle,
                DashData = DashData.ToArray()
            };
        }
    }
}
