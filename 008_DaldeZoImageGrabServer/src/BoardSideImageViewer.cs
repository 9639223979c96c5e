/*
 * Shows one board's thumbnail in a zoomable, pannable canvas, with a status bar for resolution,
 * preview size, pixel format, scale, byte size, pointer position and the pixel value under the
 * pointer. The app constructor loads the thumbnail, clones its pixels into _bitmapData and records
 * the full rectangle. OnLoad then calls InitControl, which shrinks the image if it exceeds the
 * canvas's maximum bitmap size, converts it to BGRA_8U and loads that temporary copy into the
 * image display. The full-resolution _bitmapData is kept for pixel readout, byte size, saving and
 * clipboard copying.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using DaldeZo.ImageGrabServer.Services;
using SysaLix.EasyCanvas;
using SysaLix.EasyCanvas.Overlays;
using SysaLix.EasyCanvas.WindowsForms;
using SysaLix.Imaging;
using SysaLix.Imaging.Diagnostics;
using SysaLix.Imaging.EasyCanvas;
using SysaLix.Imaging.Files;
using SysaLix.Imaging.GDI;
using SysaLix.Imaging.OpenCvSharp;

namespace DaldeZo.ImageGrabServer;

internal partial class BoardSideImageViewer : Form
{
    private readonly Canvas            _canvas;
    private readonly ImageDisplay      _imageDisplay;
    /// <summary>
    /// Gates the cast to KnownFormat in the mouse-move readout.
    /// </summary>
    private          bool              _isKnownFormat;
    /// <summary>
    /// Shrink factor of the displayed preview, 1 when the image fits the canvas limit.
    /// </summary>
    private          float             _scale = 1f;
    /// <summary>
    /// Full-resolution pixels; stays null when the board has no thumbnail.
    /// </summary>
    private          IBitmapData       _bitmapData;
    private          Rectangle         _fullRect;
    /// <summary>
    /// Size of the displayed preview, equal to _fullRect.Size unless shrunk.
    /// </summary>
    private          Size              _size;
    private readonly ImageGrabServerApp _app;
    private readonly IBoardInfo        _boardSideGrabContext;
    private readonly string           _filePath;

    /// <summary>
    /// Fits the whole full-resolution rectangle into the view, then refreshes the status bar
    /// because the scale changed.
    /// </summary>
    private void ToolStripButton1_Click(object sender, EventArgs e)
    {
        _canvas.ViewPort.FitContentView(_fullRect);
        UpdateStatusBar();
        _canvas.Invalidate();
    }

    /// <summary>
    /// Resets the view scale to 1, anchored on the control's center.
    /// </summary>
    private void ToolStripButton2_Click(object sender, EventArgs e)
    {
        _canvas.ViewPort.SetScale(1, _canvas.ViewPort.GetCtrlCenter());
        UpdateStatusBar();
        _canvas.Invalidate();
    }


    /// <summary>
    /// Sets up the canvas layers in order: the tile background, then the image display above it,
    /// then a pixel-border overlay bound to the same viewport.
    /// </summary>
    public BoardSideImageViewer()
    {
        InitializeComponent();
        _canvas       = canvasPanel1.Canvas;
        _imageDisplay = new ImageDisplay();

        _canvas.Background.Add(new TileBackground());
        _canvas.Background.Add(_imageDisplay);
        _canvas.Overlays.Add(new PixelBorder {ViewPort = _canvas.ViewPort});

        _canvas.EnableLock  =  true;
        _canvas.ScaleChanged += OnCanvasScaleChanged;
        _canvas.MouseMove    += OnCanvasMouseMove;


        保存SToolStripButton.Click += async (_, _) => await SaveImage();
    }

    /// <summary>
    /// Chains to this() so the canvas exists before the thumbnail is read. The loaded bitmap is
    /// disposed when the constructor ends, so only the CloneData copy survives. If GetThumb returns
    /// null, _bitmapData stays null and OnLoad skips InitControl.
    /// </summary>
    public BoardSideImageViewer(ImageGrabServerApp app, IBoardInfo boardSideGrabContext) : this()
    {
        _app = app;
        _boardSideGrabContext = boardSideGrabContext;
        _filePath = _app.BoardManager.GetThumbFilePath(boardSideGrabContext.Id);

        using var bitmap = _app.BoardManager.GetThumb(boardSideGrabContext.Id);
        if (bitmap != null)
        {
            _bitmapData      = bitmap.CloneData();
            _fullRect        = _bitmapData.GetRectangle();
            _size            = _fullRect.Size;
            _isKnownFormat   = _bitmapData.PixelFormat.IsKnownFormat();
            _imageDisplay.DisplayRange = _fullRect;

            Text += $" - {boardSideGrabContext.Id}";
        }
    }

    private void OnCanvasMouseMove(object sender, CanvasMouseEventArgs e)
    {
        // The int casts truncate toward zero, so a real point of (-0.4, 3.7) becomes pixel (0, 3)
        // and still gets a readout.
        var realPoint = _canvas.ViewPort.ToRealPoint(e.Location);
        var imgPoint  = new Point((int)realPoint.X, (int)realPoint.Y);
        toolStripStatusLabel12.Text = $"[{imgPoint.X}, {imgPoint.Y}]";

        // The range is inclusive, 0 to Width-1. With no thumbnail, _fullRect is 0x0, so every
        // point fails here and shows N/A.
        if (imgPoint.X < 0 || imgPoint.Y < 0 || imgPoint.X > _fullRect.Width - 1 || imgPoint.Y > _fullRect.Height - 1 ||
            !_isKnownFormat)
        {
            lbPixelValue.Text = "N/A";
            return;
        }

        switch ((KnownFormat)_bitmapData.PixelFormat)
        {
            case KnownFormat.Gray_8U:
                lbPixelValue.Text = $"{_bitmapData.GetPixel<Gray_8U>(imgPoint.X, imgPoint.Y)}";
                break;
            case KnownFormat.Gray_16U:
                lbPixelValue.Text = $"{_bitmapData.GetPixel<Gray_16U>(imgPoint.X, imgPoint.Y)}";
                break;
            case KnownFormat.RGB_8U:
                lbPixelValue.Text = $"{_bitmapData.GetPixel<RGB_8U>(imgPoint.X, imgPoint.Y)}";
                break;
            case KnownFormat.BGRA_8U:
                lbPixelValue.Text = $"{_bitmapData.GetPixel<BGRA_8U>(imgPoint.X, imgPoint.Y)}";
                break;
            case KnownFormat.ARGB_8U:
                lbPixelValue.Text = $"{_bitmapData.GetPixel<ARGB_8U>(imgPoint.X, imgPoint.Y)}";
                break;
            case KnownFormat.Gray_32F:
                lbPixelValue.Text = $"{_bitmapData.GetPixel<Gray_32F>(imgPoint.X, imgPoint.Y)}";
                break;
            case KnownFormat.Gray_8S:
                lbPixelValue.Text = $"{_bitmapData.GetPixel<Gray_8S>(imgPoint.X, imgPoint.Y)}";
                break;
            case KnownFormat.Gray_16S:
                lbPixelValue.Text = $"{_bitmapData.GetPixel<Gray_16S>(imgPoint.X, imgPoint.Y)}";
                break;
            case KnownFormat.Gray_32S:
                lbPixelValue.Text = $"{_bitmapData.GetPixel<Gray_32S>(imgPoint.X, imgPoint.Y)}";
                break;
            case KnownFormat.RGB_16U:
                lbPixelValue.Text = $"{_bitmapData.GetPixel<RGB_16U>(imgPoint.X, imgPoint.Y)}";
                break;
            case KnownFormat.BGR_8U:
                lbPixelValue.Text = $"{_bitmapData.GetPixel<BGR_8U>(imgPoint.X, imgPoint.Y)}";
                break;
            case KnownFormat.BGR_16U:
                lbPixelValue.Text = $"{_bitmapData.GetPixel<BGR_16U>(imgPoint.X, imgPoint.Y)}";
                break;
            case KnownFormat.ARGB_16U:
                lbPixelValue.Text = $"{_bitmapData.GetPixel<ARGB_16U>(imgPoint.X, imgPoint.Y)}";
                break;
            case KnownFormat.BGRA_16U:
                lbPixelValue.Text = $"{_bitmapData.GetPixel<BGRA_16U>(imgPoint.X, imgPoint.Y)}";
                break;
        }
    }

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        // Without a thumbnail the form opens empty and the status labels keep their dashes.
        if (_bitmapData is null) return;
        InitControl();
    }

    private void InitControl()
    {
        var maximumBitmapSize = _canvas.MaximumBitmapSize;

        (_size, _scale) = GetSafeImageSize(_fullRect.Size, maximumBitmapSize);

        var originalData = _bitmapData;
        // A thumb larger than the canvas can hold is loaded as the reduced preview.
        if (_size != _fullRect.Size)
            originalData = _bitmapData.CvResize(_size.Width, _size.Height);
        // The display is fed BGRA_8U. A resized copy is disposed once converted, because only the
        // converted copy is loaded.
        if (originalData.PixelFormat != PixelFormatInfo.BGRA_8U)
        {
            // 可视化还得是它……
            var converted = originalData.Convert(KnownFormat.BGRA_8U);
            if (originalData != _bitmapData) originalData.Dispose();
            originalData = converted;
        }

        try
        {
            _imageDisplay.LoadImage(_canvas.RenderTarget, originalData, false);
        }
        finally
        {
            // Only the resized or converted temporary copy is disposed here. _bitmapData stays
            // alive because the pixel readout, save and copy actions still read from it.
            if (!ReferenceEquals(originalData, _bitmapData)) originalData.Dispose();
        }

        // The display range is _fullRect, so the check uses full-resolution size even when a
        // shrunk preview is shown. A larger image is fitted; a smaller one is centered at the
        // current scale.
        if (_fullRect.Width > _canvas.ViewPort.ViewPortSize.Width || _fullRect.Height > _canvas.ViewPort.ViewPortSize.Height)
            _canvas.ViewPort.FitContentView(_fullRect);
        else
            _canvas.ViewPort.MoveViewToPoint(_fullRect.GetCenterF(), _canvas.ViewPort.GetCtrlCenter());

        _canvas.Invalidate();

        UpdateStatusBar();
    }

    protected override void OnClosed(EventArgs e)
    {
        base.OnClosed(e);
        // Disposes the image display created in the constructor, after the base close handling.
        _imageDisplay.Dispose();
    }

    private void OnCanvasScaleChanged(object sender, ScaleChangedEventArgs e)
    {
        // Keeps the scale label in step with mouse-wheel zooming, which bypasses UpdateStatusBar.
        lableScale.Text = $@"{_canvas.ViewPort.Scale:P2}";
    }

    private void UpdateStatusBar()
    {
        if (_bitmapData is null) return;
        labelFull.Text         = $@"{_fullRect.Width}x{_fullRect.Height}";
        // Blank when the preview is unshrunk; otherwise it reads, e.g., "预览 4096x2048 (51.20%)".
        labelView.Text         = _size == _fullRect.Size ? string.Empty : $@"预览 {_size.Width}x{_size.Height} ({_scale:P2})";
        labalPixelFormat.Text  = $@"{_bitmapData.PixelFormat}";
        lableScale.Text        = $@"{_canvas.ViewPort.Scale:P2}";
        // The long cast keeps large images from overflowing int: a stride of 40000 bytes times
        // 60000 rows is 2.4 billion.
        lableDataLength.Text   = ((long)_bitmapData.Stride * _bitmapData.Height).BytesToReadable();
    }

    /// <summary>
    /// Saves the full-resolution data, not the preview. The button is disabled for the duration so
    /// a second save can't start while one runs.
    /// </summary>
    private async Task SaveImage()
    {
        保存SToolStripButton.Enabled = false;
        try
        {
            using var sfd = new SaveFileDialog();
            sfd.AddExtension = true;
            sfd.Filter       = "位图文件(*.bmp)|*.bmp|LBT-RAW(*.raw)|*.raw";
            if (sfd.ShowDialog() == DialogResult.OK)
            {
                // Exact, case-sensitive match: a name ending in ".BMP" falls to the default branch
                // and nothing is written.
                var ext = Path.GetExtension(sfd.FileName);
                switch (ext)
                {
                    case ".bmp":
                        // The file write runs off the UI thread so the form stays responsive.
                        await Task.Run(() => _bitmapData.SaveToBitmapFile(sfd.FileName));
                        break;
                    case ".raw":
                        await Task.Run(() => _bitmapData.SaveLBTRawFile(sfd.FileName));
                        break;
                    default:
                        MessageBox.Show("文件未保存", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        break;
                }
            }
        }
        catch (Exception ex)
        {
            // Dialog, extension and write errors all end here; the finally block still re-enables
            // the button.
            MessageBox.Show($"保存文件出现错误：{ex.Message}", "操作失败", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            保存SToolStripButton.Enabled = true;
        }
    }

    /// <summary>
    /// Scales by the longer side so both dimensions end up at or below max, keeping the aspect
    /// ratio; the int casts round down.
    /// </summary>
    private static (Size Size, float Scale) GetSafeImageSize(Size size, int max)
    {
        if (size.Width <= max && size.Height <= max) return (size, 1);
        var scale = max / (float)Math.Max(size.Width, size.Height);
        return (new Size((int)(size.Width * scale), (int)(size.Height * scale)), scale);
    }


    private void toolStripButton3_Click(object sender, EventArgs e)
    {
        try
        {
            // Asks for confirmation once the data reaches 1 GiB (1024³ bytes).
            if (_bitmapData.GetDataLength() / (1024f * 1024 * 1024) >= 1)
            {
                var dr = MessageBox.Show("图像文件过大，是否继续？", "复制到剪贴板", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (dr == DialogResult.No) return;
            }

            // The clipboard receives the full-resolution image; the temporary Bitmap is disposed
            // right after SetImage.
            using var bitmap = _bitmapData.AsBitmap();
            Clipboard.SetImage(bitmap);
            MessageBox.Show("操作完成", "复制到剪贴板", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        catch (Exception exception)
        {
            MessageBox.Show($"操作失败：{exception.Message}", "操作失败", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    private void toolStripButton4_Click(object sender, EventArgs e)
    {
        // Opens Explorer with the thumbnail file selected; the quotes keep a path containing
        // spaces as one argument.
        Process.Start("explorer.exe", " /select,\"" + _filePath + "\"");
    }
}
