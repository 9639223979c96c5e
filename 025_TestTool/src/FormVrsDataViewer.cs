/*
 * Shows a camera thumbnail on a canvas and marks each defect read from a JSON .vrs file. The
 * constructors set up a background image overlay. Loading the form, or picking a file from the
 * toolbar, reads the thumbnail beside the .vrs file, deserializes the defects, converts their
 * coordinates to image pixels and redraws them as markers on the first layer.
 */
using SysaLix.Briterio.WindowsForms;
using SysaLix.Imaging;
using SysaLix.Imaging.EasyCanvas;
using SysaLix.Imaging.GDI;
using Newtonsoft.Json;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using static TestTool.VRS;
using Canvas = SysaLix.EasyCanvas.Canvas;

namespace TestTool
{
    public partial class FormVrsDataViewer : Form
    {
        public FormVrsDataViewer()
        {
            InitializeComponent();
            _canvas = this.canvasPanel1.Canvas;
            _imageDisplay = new SysaLix.EasyCanvas.Overlays.ImageDisplay();
            _canvas.Background.Add(_imageDisplay);
        }
        string _vrsFileName;

        public FormVrsDataViewer(string vrsFileName) : this()
        {
            _vrsFileName = vrsFileName;
        }
        readonly Canvas _canvas;
        readonly SysaLix.EasyCanvas.Overlays.ImageDisplay _imageDisplay;
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            LoadData();
        }
        private void 打开OToolStripButton_Click(object sender, EventArgs e)
        {
            // If the dialog is cancelled, nothing is reloaded.
            if (!DialogHelper.OpenFileDialog(this, out _vrsFileName, config =>
            {
                config.DefaultExt = ".vrs";
                config.Filter = "*.vrs|*.vrs";
            }))
                return;
            LoadData();
        }
        void LoadData()
        {
            FileInfo fileInfo = new FileInfo(_vrsFileName);
            if (fileInfo.DirectoryName == null) return;
            // The thumbnail is found from the first character of the .vrs name only: "A123.vrs"
            // looks for "A_thumbnail_CAM.jpg" in the same folder.
            string fileName = Path.Combine(fileInfo.DirectoryName, $"{fileInfo.Name[0]}_thumbnail_CAM.jpg");
            using (Bitmap image = (Bitmap)Image.FromFile(fileName))
            using (var adp = image.CreateAdapter())
            {
                _imageDisplay.LoadImage(_canvas.RenderTarget, adp, true);
                _imageDisplay.DisplayRange = adp.GetRectangle();
                var vrsData = JsonConvert.DeserializeObject<ExportVrs>(File.ReadAllText(_vrsFileName));
                float pixelSize = vrsData.PixelSize;
                // Coordinates become pixels as value / pixelSize / 1000 * 0.1, so X 20000 with
                // pixelSize 1 gives 2. Y is subtracted from the image height so that it counts
                // upward from the bottom edge.
                var pointfs = vrsData.Defects
                    .Select(d => new PointF(d.X / pixelSize / 1000 * 0.1f, adp.Height - d.Y / pixelSize / 1000 * 0.1f))
                    .ToArray();
                // Clearing first keeps markers from an earlier load from piling up.
                _canvas.Layers[0].Objects.Clear();
                foreach (var pointf in pointfs)
                {
                    _canvas.Layers[0].Objects.Add(new SysaLix.EasyCanvas.Objects.CircleObject { Disable = true, Center = pointf, Radius = 100, Style = { Stroke = { StrokeWidth = 2 } } });
                    _canvas.Layers[0].Objects.Add(new SysaLix.EasyCanvas.Objects.PointObject { Disable = true, Location = pointf, Color = Color.Red,Style={Stroke={StrokeWidth=2 } } });
                }

            }
        }
    }
}
