using System.Collections.Generic;

namespace DaldeZo.Reviewer.Services.VrsOutput
{
    /// <summary>
    /// The .vrs file (JSON) the VRS station and the test tool's VRS viewer read: positions in
    /// nanometres on the CAD image, Y counted from the image's bottom edge.
    /// </summary>
    public class ExportVrs
    {
        /// <summary>
        /// Micrometres per pixel of the full CAD image.
        /// </summary>
        public float PixelSize { get; set; }

        public List<VrsDefect> Defects { get; set; } = new List<VrsDefect>();
    }

    public class VrsDefect
    {
        public float X { get; set; }
        public float Y { get; set; }
    }
}
