/*
 * Displays one bitmap on a pannable, zoomable canvas, with status-bar details and a live readout
 * of the pixel under the mouse. A bitmap arrives from the constructor or the Open menu; InitBitmap
 * records its geometry and format, and InitControl uploads a display copy to the canvas and fits
 * or centres the view. InitControl needs the form loaded, so the constructor path defers it to
 * OnLoad, while the Open menu calls it directly. The full-resolution _bitmapData is kept for pixel
 * lookups, saving and clipboard export, even when the canvas shows a reduced preview.
 */
using SysaLix.EasyCanvas;
using SysaLix.EasyCanvas.Overlays;
using SysaLix.Imaging;
using SysaLix.Imaging.Diagnostics;
using SysaLix.Imaging.EasyCanvas;
using SysaLix.Imaging.Files;
using SysaLix.Imaging.GDI;
using SysaLix.Imaging.OpenCvSharp;

namespace ImageViewer
{
    /// <summary>
    /// 用于查看图像的窗体
    /// </summary>
    internal partial class BitmapDataViewer : Form
    {

        readonly Canvas _canvas;
        readonly ImageDisplay2 _imageDisplay;
        readonly TileBackground _tileBackground;

        /// <summary>
        /// Cached by InitBitmap so each mouse move can skip unsupported formats without querying
        /// the pixel format again.
        /// </summary>
        bool _isKnownFormat;
        IBitmapData? _bitmapData;
        /// <summary>
        /// Full-resolution bounds of _bitmapData; view-port coordinates are measured against this
        /// rectangle.
        /// </summary>
        Rectangle _fullRect;
        /// <summary>
        /// Size actually uploaded to the canvas; smaller than _fullRect.Size only when
        /// GetSafeImageSize had to shrink the image.
        /// </summary>
        Size _size;

        /// <summary>
        /// Ratio of _size to the full size, shown in the preview label; 1 when no shrinking
        /// happened.
        /// </summary>
        float _scale = 1;

        #region 构造函数

        public BitmapDataViewer()
        {
            InitializeComponent();

            _canvas = canvasPanel1.Canvas;

            // The tile background is added to the background list before the image display.
            _imageDisplay = new ImageDisplay2();
            _tileBackground = new TileBackground();
            _canvas.Background.Add(_tileBackground);
            _canvas.Background.Add(_imageDisplay);

            // 添加像素边界
            _canvas.Overlays.Add(new PixelBorder() { ViewPort = _canvas.ViewPort });

            _canvas.EnableLock = true;
            _canvas.ScaleChanged += OnCanvasScaleChanged;
            _canvas.MouseMove += OnCanvasMouseMove;

            保存SToolStripButton.Click += async (_, e) => await SaveImage();
        }

        /// <summary>
        /// The bitmap becomes _bitmapData, so opening another file from the menu later disposes it.
        /// </summary>
        public BitmapDataViewer(IBitmapData bitmapData) : this() => InitBitmap(bitmapData);

        public BitmapDataViewer(string[] args) : this()
        {
            // With no argument the form opens empty, and OnLoad skips InitControl.
            if (args.Length < 1) return;

            // The extension is lowercased, so ".BMP" and ".bmp" load the same way. A file that
            // cannot be read is reported and the form opens empty.
            try
            {
                switch (Path.GetExtension(args[0]).ToLower())
                {
                    case ".bmp":
                        var original = FileHelper.LoadBitmapFile(args[0], true);
                        InitBitmap(original);
                        break;
                    case ".raw":
                        var raw = FileHelper.LoadLBTRawFile(args[0]);
                        InitBitmap(raw);
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("打开文件出现错误：" + ex.Message, "操作失败", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #endregion

        private void InitBitmap(IBitmapData bitmapData)
        {
            _bitmapData = bitmapData;
            _fullRect = _bitmapData.GetRectangle();
            _size = _fullRect.Size;
            _isKnownFormat = _bitmapData.PixelFormat.IsKnownFormat();

            // 设置初始显示范围
            _imageDisplay.DisplayRange = _fullRect;
        }

        private void OnCanvasMouseMove(object? sender, CanvasMouseEventArgs e)
        {
            // The cursor is converted to image coordinates and truncated to whole pixels.
            var cp = _canvas.ViewPort.ToRealPoint(e.Location);
            var pixelPoint = new Point((int)cp.X, (int)cp.Y);
            toolStripStatusLabel12.Text = $"[{pixelPoint.X}, {pixelPoint.Y}]";

            // Valid pixels run from 0 to Width-1 and Height-1; e.g. for a 640x480 image, X = 640
            // is outside and shows "N/A".
            if (pixelPoint.X < 0 || pixelPoint.Y < 0 ||
                pixelPoint.X > (_fullRect.Width - 1) ||
                pixelPoint.Y > (_fullRect.Height - 1)
                || !_isKnownFormat)
            {
                lbPixelValue.Text = "N/A";
                return;
            }

            // The cast is reached only when _isKnownFormat is true, and each case reads the pixel
            // with its matching type so its own formatting appears in the label.
            switch ((KnownFormat)_bitmapData!.PixelFormat)
            {
                case KnownFormat.Gray_8U:
                    lbPixelValue.Text = $"{_bitmapData.GetPixel<Gray_8U>(pixelPoint.X, pixelPoint.Y)}";
                    break;
                case KnownFormat.Gray_16U:
                    lbPixelValue.Text = $"{_bitmapData.GetPixel<Gray_16U>(pixelPoint.X, pixelPoint.Y)}";
                    break;
                case KnownFormat.RGB_8U:
                    lbPixelValue.Text = $"{_bitmapData.GetPixel<RGB_8U>(pixelPoint.X, pixelPoint.Y)}";
                    break;
                case KnownFormat.BGRA_8U:
                    lbPixelValue.Text = $"{_bitmapData.GetPixel<BGRA_8U>(pixelPoint.X, pixelPoint.Y)}";
                    break;
                case KnownFormat.ARGB_8U:
                    lbPixelValue.Text = $"{_bitmapData.GetPixel<ARGB_8U>(pixelPoint.X, pixelPoint.Y)}";
                    break;
                case KnownFormat.Gray_32F:
                    lbPixelValue.Text = $"{_bitmapData.GetPixel<Gray_32F>(pixelPoint.X, pixelPoint.Y)}";
                    break;
                case KnownFormat.Gray_8S:
                    lbPixelValue.Text = $"{_bitmapData.GetPixel<Gray_8S>(pixelPoint.X, pixelPoint.Y)}";
                    break;
                case KnownFormat.Gray_16S:
                    lbPixelValue.Text = $"{_bitmapData.GetPixel<Gray_16S>(pixelPoint.X, pixelPoint.Y)}";
                    break;
                case KnownFormat.Gray_32S:
                    lbPixelValue.Text = $"{_bitmapData.GetPixel<Gray_32S>(pixelPoint.X, pixelPoint.Y)}";
                    break;
                case KnownFormat.RGB_16U:
                    lbPixelValue.Text = $"{_bitmapData.GetPixel<RGB_16U>(pixelPoint.X, pixelPoint.Y)}";
                    break;
                case KnownFormat.BGR_8U:
                    lbPixelValue.Text = $"{_bitmapData.GetPixel<BGR_8U>(pixelPoint.X, pixelPoint.Y)}";
                    break;
                case KnownFormat.BGR_16U:
                    lbPixelValue.Text = $"{_bitmapData.GetPixel<BGR_16U>(pixelPoint.X, pixelPoint.Y)}";
                    break;
                case KnownFormat.ARGB_16U:
                    lbPixelValue.Text = $"{_bitmapData.GetPixel<ARGB_16U>(pixelPoint.X, pixelPoint.Y)}";
                    break;
                case KnownFormat.BGRA_16U:
                    lbPixelValue.Text = $"{_bitmapData.GetPixel<BGRA_16U>(pixelPoint.X, pixelPoint.Y)}";
                    break;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            if (_bitmapData is null) return;

            // InitControl reads the canvas's render target and view-port size, so it runs here
            // rather than in the constructor.
            InitControl();
        }


        private void InitControl()
        {
            // 获取安全大小
            int maxBitmapSize = _canvas.MaximumBitmapSize;
            (_size, _scale) = GetSafeImageSize(_fullRect.Size, maxBitmapSize);

            IBitmapData image = _bitmapData!;
            if (_size != _fullRect.Size)
            {
                // A resized copy is made only when GetSafeImageSize reduced the size.
                image = _bitmapData!.CvResize(_size.Width, _size.Height);
            }

            // The canvas receives BGRA_8U. If image is already a resized copy, that intermediate
            // is disposed once converted; _bitmapData itself is never disposed here.
            if (image.PixelFormat != PixelFormatInfo.BGRA_8U)
            {
                var temp = image.Convert(KnownFormat.BGRA_8U);
                if (image != _bitmapData)
                    image.Dispose();
                image = temp;
            }

            try
            {
                _imageDisplay.LoadImage(_canvas.RenderTarget, image, false);
            }
            finally
            {
                // Only copies made in this method are released; the original stays alive for pixel
                // lookups and saving.
                if (image != _bitmapData)
                    image.Dispose();
            }

            // An image larger than the view port in either dimension is fitted to it; otherwise
            // the image centre is moved to the control centre.
            if (_fullRect.Width > _canvas.ViewPort.ViewPortSize.Width ||
                _fullRect.Height > _canvas.ViewPort.ViewPortSize.Height)
            {
                _canvas.ViewPort.FitContentView(_fullRect);
            }
            else
            {
                _canvas.ViewPort.MoveViewToPoint(_fullRect.GetCenterF(), _canvas.ViewPort.GetCtrlCenter());
            }

            _canvas.Invalidate();
            // Updated last, so the scale label reflects the view after fitting.
            UpdateStatusBar();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            _tileBackground?.Dispose();
            _imageDisplay.Dispose();
        }

        private void OnCanvasScaleChanged(object? sender, ScaleChangedEventArgs e)
        {
            lableScale.Text = $"{_canvas.ViewPort.Scale:P2}";
        }

        private void UpdateStatusBar()
        {
            // The empty form (no argument, or a file it could not read) keeps its placeholders.
            if (_bitmapData is null) return;
            labelFull.Text = $"{_fullRect.Width}x{_fullRect.Height}";
            labelView.Text = _size == _fullRect.Size ? string.Empty : $"预览 {_size.Width}x{_size.Height} ({_scale:P2})";
            labalPixelFormat.Text = $"{_bitmapData!.PixelFormat}";
            lableScale.Text = $"{_canvas.ViewPort.Scale:P2}";
            // Both factors are widened to long so large images cannot overflow int; e.g. stride
            // 40000 times height 60000 is 2.4e9 bytes, above int.MaxValue.
            lableDataLength.Text = Humanizer.BytesToReadable((long)_bitmapData!.Stride * (long)_bitmapData.Height);
        }

        // 保存图片
        private async Task SaveImage()
        {
            // The button stays disabled until the finally block, so a second click cannot start
            // another save while one runs.
            保存SToolStripButton.Enabled = false;
            try
            {
                using var saveFileDialog = new SaveFileDialog
                {
                    AddExtension = true,
                    Filter = "位图文件(*.bmp)|*.bmp|LBT-RAW(*.raw)|*.raw"
                };
                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    // Only the extensions ".bmp" and ".raw" are written; any other extension shows
                    // the "not saved" message.
                    switch (Path.GetExtension(saveFileDialog.FileName))
                    {
                        case ".bmp":
                            // The file is written on a thread-pool thread so the form stays
                            // responsive; the await brings errors back into the catch below.
                            await Task.Run(() => _bitmapData!.SaveToBitmapFile(saveFileDialog.FileName));
                            break;
                        case ".raw":
                            await Task.Run(() => _bitmapData!.SaveLBTRawFile(saveFileDialog.FileName));
                            break;
                        default:
                            MessageBox.Show("文件未保存", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("保存文件出现错误：" + ex.Message, "操作失败", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                保存SToolStripButton.Enabled = true;
            }
        }

        /// <summary>
        /// Returns the size unchanged with scale 1 when both sides fit; otherwise the longer side
        /// is scaled to exactly max. E.g. 20000x10000 with max 16384 gives scale 0.8192 and size
        /// 16384x8192, with the shorter side truncated toward zero.
        /// </summary>
        private static (Size NewSize, float Scale) GetSafeImageSize(Size size, int max)
        {
            if (size.Width <= max && size.Height <= max) return (size, 1f);

            var scale = (float)max / Math.Max(size.Width, size.Height);
            Size newSize = new((int)(size.Width * scale), (int)(size.Height * scale));

            return (newSize, scale);
        }

        private void ToolStripButton1_Click(object sender, EventArgs e)
        {
            // Fits the full-resolution rectangle, matching the coordinates set by DisplayRange.
            _canvas.ViewPort.FitContentView(_fullRect);
            UpdateStatusBar();
            _canvas.Invalidate();
        }

        private void ToolStripButton2_Click(object sender, EventArgs e)
        {
            // Scale 1 shows one image pixel per screen pixel, anchored at the control centre.
            _canvas.ViewPort.SetScale(1, _canvas.ViewPort.GetCtrlCenter());
            UpdateStatusBar();
            _canvas.Invalidate();
        }

        private void toolStripButton3_Click(object sender, EventArgs e)
        {
            try
            {
                // The dialog appears at 1 GiB or more; e.g. a 32768x32768 BGRA image is 4 GiB and
                // asks first, and answering No skips the copy.
                if (_bitmapData!.GetDataLength(true) / 1024f / 1024f / 1024f >= 1)
                {
                    DialogResult dialogResult = MessageBox.Show("图像文件过大，是否继续？",
                        "复制到剪贴板",
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question);

                    if (dialogResult == DialogResult.No) return;
                }

                // The temporary bitmap is disposed once the clipboard has been set.
                using var temp = _bitmapData!.ToBitmap();
                Clipboard.SetImage(temp);

                MessageBox.Show("操作完成", "复制到剪贴板", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show("操作失败：" + ex.Message, "操作失败", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void 打开OToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using var ofd = new OpenFileDialog();
            if (ofd.ShowDialog() == DialogResult.OK && !string.IsNullOrWhiteSpace(ofd.FileName))
            {
                try
                {
                    // The extension is lowercased, and files with any other extension are ignored
                    // without a message.
                    switch (Path.GetExtension(ofd.FileName)?.ToLower())
                    {
                        case ".bmp":
                            // The previous image is released once the replacement has loaded, so a
                            // file that cannot be read is reported and leaves the shown image in place.
                            var bmp = FileHelper.LoadBitmapFile(ofd.FileName, true);
                            _bitmapData?.Dispose();
                            _bitmapData = bmp;
                            InitBitmap(_bitmapData);
                            // Rebuilds the canvas image, view and status bar for the new bitmap.
                            InitControl();
                            break;
                        case ".raw":
                            var raw = FileHelper.LoadLBTRawFile(ofd.FileName);
                            _bitmapData?.Dispose();
                            _bitmapData = raw;
                            InitBitmap(_bitmapData);
                            InitControl();
                            break;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("打开文件出现错误：" + ex.Message, "操作失败", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void toolStripButton4_Click(object sender, EventArgs e)
        {
            // The brightness form receives the image display, so its settings act on what the
            // canvas draws.
            var temp = new FormSetBrightness(_imageDisplay);
            temp.Show();

            var loc = PointToScreen(canvasPanel1.Location);
            // Places the tool window at the top-right corner of the canvas panel in screen
            // coordinates.
            temp.Location = new Point(loc.X + canvasPanel1.Width - temp.Width, loc.Y);
            temp.SettingChanged += Form_SettingChanged;
            // The handler is detached on close so a closed brightness form no longer triggers
            // redraws.
            temp.Closed += (o, args) =>
            {
                if (o is FormSetBrightness form) form.SettingChanged -= Form_SettingChanged;
            };
        }

        /// <summary>
        /// Redraws the canvas so brightness changes appear immediately.
        /// </summary>
        private void Form_SettingChanged(object? sender, EventArgs e) => _canvas.Invalidate();

        private void 退出XToolStripMenuItem_Click(object sender, EventArgs e) => Close();
    }
}
