/*
 * Pairs a stroke style and a fill style, both created with defaults. Clone deep-copies each one
 * and throws if either was set to null.
 */
namespace SysaLix.EasyCanvas.Style
{
    public class GeometryStyle
    {
        public StrokeLineStyle Stroke { get; set; } = new StrokeLineStyle();

        public FillStyle Fill { get; set; } = new FillStyle();

        public GeometryStyle Clone()
        {
            return new GeometryStyle()
            {
                Fill = Fill.Clone(),
                Stroke = Stroke.Clone()
            };
        }
    }
}
