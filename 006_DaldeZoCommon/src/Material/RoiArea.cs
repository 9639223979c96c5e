/*
 * Region of interest given as a float rectangle plus an angle. RoiAreaData is a struct with the
 * same two properties.
 */
using System.Drawing;

namespace DaldeZo.Common.Material
{
    public class RoiArea
    {
        public RectangleF ROI { get; set; }

        public float Angle { get; set; }

        public Rectangle ToRectangle(float ratio = 1)
        {
            // Each field is scaled by ratio and cast to int, which truncates toward zero. ROI
            // (12.7, 3.9, 40.5, 20) with ratio 0.5 gives (6, 1, 20, 10). Angle is not applied.
            return new Rectangle(
                (int)(this.ROI.X * ratio),
                (int)(this.ROI.Y * ratio),
                (int)(this.ROI.Width * ratio),
                (int)(this.ROI.Height * ratio)
                );
        }

    }

    public struct RoiAreaData
    {
        public RectangleF ROI { get; set; }

        public float Angle { get; set; }
    }
}
