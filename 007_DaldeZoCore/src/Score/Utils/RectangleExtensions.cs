using System.Drawing;

namespace DaldeZo.Core.Score.Utils
{
    /// <summary>
    /// Width times Height. A negative side yields a negative area.
    /// </summary>
    public static class RectangleExtensions
    {
        /// <summary>
        /// Returns Area of the rectangle, which is the Width * Height
        /// </summary>

        public static float Area(this RectangleF source) => source.Width * source.Height;
    }
}
