namespace TestTool
{
    /// <summary>
    /// The .vrs file of a reviewed board side (JSON written by the reviewer's VRS output): the
    /// pixel size and the confirmed defects, in the units FormVrsDataViewer scales by.
    /// </summary>
    public static class VRS
    {
        public class ExportVrs
        {
            public float PixelSize { get; set; }

            public List<Defect> Defects { get; set; } = new List<Defect>();
        }

        public class Defect
        {
            public float X { get; set; }

            public float Y { get; set; }
        }
    }
}
