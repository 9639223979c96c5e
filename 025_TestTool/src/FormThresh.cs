/*
 * Previews and tunes threshold settings for a sample image on a zoomable canvas. The constructor
 * builds a view model from the 24-bit image, the mask and the incoming ThreshParam, then stacks a
 * checkered background and three image layers on the canvas. OnLoad subscribes to the view model's
 * image events and binds the controls to its properties. It calls Init only after that, so
 * anything Init raises reaches the handlers. The mask preview and the threshold result share one
 * overlay layer, so the one whose update came last is what shows, and the ThreshParam property
 * hands the edited parameters back to the caller.
 */
using System;
using System.Drawing;
using System.Linq.Expressions;
using System.Windows.Forms;
using DaldeZo.Common.Material;
using DaldeZo.Core;
using SysaLix.Briterio.WindowsForms;
using SysaLix.EasyCanvas;
using SysaLix.EasyCanvas.Overlays;
using SysaLix.Imaging;
using SysaLix.Imaging.EasyCanvas;
using SysaLix.Imaging.GDI;
using SysaLix.Imaging.PixelMapper.Gray8U;
using ColorExt = SysaLix.Imaging.GDI.ColorExt;

namespace TestTool
{
    internal partial class FormThresh : Form
    {
        private readonly Canvas _canvas;

        private readonly ThreshDesignerViewModel _designerViewModel;

        /// <summary>
        /// Colors the threshold result by gray level, using the table built below.
        /// </summary>
        private readonly LutMapper _threshMapper;

        private readonly MaskMapper _maskMapper;

        public ThreshParam ThreshParam => _designerViewModel.ThreshParam;

        private readonly ImageDisplay _imageDisplay = new ImageDisplay();

        private readonly ImageDisplay _imageDisplayCad = new ImageDisplay();

        private readonly ImageDisplay _imageDisplayOverlay = new ImageDisplay();

        public FormThresh(IBitmapData image24, IBitmapData cadMask, ThreshParam threshParam)
        {
            InitializeComponent();

            WindowState = FormWindowState.Maximized;

            _designerViewModel = new ThreshDesignerViewModel(image24, cadMask, threshParam);

            _maskMapper = new MaskMapper
            {
                MaskColor = Color.Aqua.ToBGRA_8U()
            };

            // One entry per 8-bit gray level, and only levels 64, 127, 128 and 255 get a color. A
            // ThreshImage pixel of 128 draws magenta and 127 hot pink, while every other entry
            // keeps the default BGRA_8U value.
            var threshMap = new BGRA_8U[256];
            threshMap[255] = Color.Aqua.ToBGRA_8U();
            threshMap[64] = Color.LightSeaGreen.ToBGRA_8U();
            threshMap[128] = Color.Magenta.ToBGRA_8U();
            threshMap[127] = Color.HotPink.ToBGRA_8U();

            _threshMapper = new LutMapper(threshMap);

            _canvas = canvasPanel1.Canvas;

            var c1 = new BGR_8U(50, 50, 50);
            var c2 = new BGR_8U(90, 90, 90);
            // Two dark grays with a tile size of 10 give a checkered backdrop behind the layers
            // added after it.
            _canvas.Background.Add(new TileBackground(c1, c2, 10));
            _canvas.Background.Add(_imageDisplay);
            _canvas.Background.Add(_imageDisplayOverlay);
            _canvas.Background.Add(_imageDisplayCad);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // With no sample image the method returns before any event, binding or Init is set up,
            // so the controls stay unbound.
            if (_designerViewModel.SampleImage == null)
                return;

            // Fits the view to the sample image's rectangle so the whole image is visible at
            // first.
            _canvas.ViewPort.FitContentView(_designerViewModel.SampleImage.GetRectangle(), 0, 0);

            // 通道图（样本图）
            _designerViewModel.ChannelImageUpdated += (_, _) =>
            {
                _imageDisplay.LoadImage(_canvas.RenderTarget, _designerViewModel.ChannelImage, false);
                _canvas.Invalidate();
            };
            // 遮罩图（遮罩预览）
            _designerViewModel.MaskImageUpdated += (_, _) =>
            {
                _imageDisplayOverlay.LoadImage(_canvas.RenderTarget, _designerViewModel.MaskImage, _maskMapper, false);
                _canvas.Invalidate();
            };
            // 阈值处理后的图（处理结果）
            _designerViewModel.ThreshImageUpdated += (_, _) =>
            {
                // Loads into the same overlay as the mask preview, replacing it until the mask is
                // updated again.
                _imageDisplayOverlay.LoadImage(_canvas.RenderTarget, _designerViewModel.ThreshImage, _threshMapper, false);
                _canvas.Invalidate();
            };

            trackBarMaskThresh.BindTrackBar(_designerViewModel, src => src.MaskThresh);
            numThreshBlank.BindValue(_designerViewModel, src => src.BlackValue);
            numBoardDark.BindValue(_designerViewModel, src => src.BoardValue);
            numBoardBrightness.BindValue(_designerViewModel, src => src.CopperValue);
            numEdgeWidth.BindValue(_designerViewModel, d => d.EdgeWidth);
            // Both ratio bars are bound with 1000 as the scale, taken from
            // trackBarThresh1.Maximum; trackBarThresh2 is also set to Maximum 1000 in
            // InitializeComponent.
            trackBarThresh1.BindTrackBar(_designerViewModel, src => src.ThreshRatio1, trackBarThresh1.Maximum);
            trackBarThresh2.BindTrackBar(_designerViewModel, src => src.ThreshRatio2, trackBarThresh1.Maximum);
            labelMaskThresh.BindText(_designerViewModel, src => src.MaskThresh);
            labelThresh1.BindText(_designerViewModel, src => src.Thresh1);
            labelThresh2.BindText(_designerViewModel, src => src.Thresh2);

            // Opacity runs 0 to 255, matching the bar's designer range. The ValueChanged handler
            // invalidates the canvas so the new opacity is redrawn.
            trackBarOpacity.BindTrackBar(_imageDisplayOverlay, src => src.Opacity, 255);
            trackBarOpacity.ValueChanged += (_, _) => _canvas.Invalidate();

            pictureBox1.BindProperty(ctrl => ctrl.BackColor, _designerViewModel, d => d.MaskColor);
            // A color change updates the mapper and reloads the mask into the shared overlay,
            // which hides a threshold result shown there.
            pictureBox1.BackColorChanged += (_, _) =>
            {
                _maskMapper.MaskColor = _designerViewModel.MaskColor.ToBGRA_8U();
                _imageDisplayOverlay.LoadImage(_canvas.RenderTarget, _designerViewModel.MaskImage, _maskMapper, false);
                _canvas.Invalidate();
            };
            // The dialog opens on the current mask color, and cancelling leaves it unchanged. On
            // OK the view model is set, and the binding then updates the swatch's BackColor, which
            // runs the handler above.
            pictureBox1.Click += (_, _) =>
            {
                colorDialog1.Color = _designerViewModel.MaskColor;
                if (colorDialog1.ShowDialog() != DialogResult.OK)
                    return;

                _designerViewModel.MaskColor = colorDialog1.Color;
            };

            cbKeepWeekResidual.BindCheckBox(_designerViewModel, d => d.KeepWeekResidual);
            cbRemoveResidualAtExtendBorder.BindCheckBox(_designerViewModel, d => d.RemoveResidualAtExtendBorder);
            cbRemoveResidualAtExtendBorder.CheckStateChanged +=
                (_, _) =>
                {
                    if (cbRemoveResidualAtExtendBorder.Checked)
                        DialogHelper.Alert("勾选" + cbRemoveResidualAtExtendBorder.Text + "选项会导致边界缺陷无法分析。请悉知！", "注意");
                };

            // The combo items B, G, R, R-B, R-G, R-G+B are mapped to ColorChannel by index. The
            // index is set before the handler is attached, so this initial assignment does not
            // write back to the view model.
            comboBox1.SelectedIndex = (int)_designerViewModel.ColorChannel;
            comboBox1.SelectedIndexChanged += (_, _) =>
            {
                _designerViewModel.ColorChannel = (ColorChannel)comboBox1.SelectedIndex;
            };

            // Runs last so that every subscription and binding above is already in place.
            _designerViewModel.Init();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // The view model is released once the form has closed.
            _designerViewModel.Dispose();
        }

        private void button2_Click(object sender, EventArgs e)
        {
            // Passes true unless the modifier state is exactly Control; Ctrl+Shift, for example,
            // still passes true.
            _designerViewModel.UpdateThresh(ModifierKeys != Keys.Control);
        }

        private void button4_Click(object sender, EventArgs e)
        {
            // numThreshBlank is disabled, so this button is how BlackValue gets set, by copying
            // the current mask threshold into it.
            _designerViewModel.BlackValue = _designerViewModel.MaskThresh;
        }
    }

    internal partial class FormThresh
    {
        private System.ComponentModel.IContainer components = null;

        private SysaLix.EasyCanvas.WindowsForms.CanvasPanel canvasPanel1;

        private ColorDialog colorDialog1;

        private ColorDialog colorDialog2;

        private PictureBox pictureBox1;

        private Label label7;

        private Label label8;

        private TrackBar trackBarOpacity;

        private TabControl tabControl1;

        private TabPage tabPage2;

        private Label label9;

        private TrackBar trackBarMaskThresh;

        private Label labelThresh2;

        private Button button3;

        private Button button2;

        private NumericUpDown numBoardDark;

        private Label label2;

        private Button button1;

        private Label labelMaskThresh;

        private Label label3;

        private TrackBar trackBarThresh2;

        private NumericUpDown numBoardBrightness;

        private Label label1;

        private Label labelThresh1;

        private Label label5;

        private TrackBar trackBarThresh1;

        private NumericUpDown numEdgeWidth;

        private Label label6;

        private Button button4;

        private NumericUpDown numThreshBlank;

        private Label label4;

        private Label label10;

        private ComboBox comboBox1;

        private CheckBox cbKeepWeekResidual;

        private CheckBox cbRemoveResidualAtExtendBorder;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Wires button4 and button2 to their Click handlers. button1 and button3 carry
        /// DialogResult OK and Cancel, so either one closes the form when it is shown as a modal
        /// dialog.
        /// </summary>
        private void InitializeComponent()
        {
            canvasPanel1 = new SysaLix.EasyCanvas.WindowsForms.CanvasPanel();
            colorDialog1 = new System.Windows.Forms.ColorDialog();
            colorDialog2 = new System.Windows.Forms.ColorDialog();
            pictureBox1 = new System.Windows.Forms.PictureBox();
            label7 = new System.Windows.Forms.Label();
            label8 = new System.Windows.Forms.Label();
            trackBarOpacity = new System.Windows.Forms.TrackBar();
            tabControl1 = new System.Windows.Forms.TabControl();
            tabPage2 = new System.Windows.Forms.TabPage();
            cbKeepWeekResidual = new System.Windows.Forms.CheckBox();
            label10 = new System.Windows.Forms.Label();
            comboBox1 = new System.Windows.Forms.ComboBox();
            button4 = new System.Windows.Forms.Button();
            numThreshBlank = new System.Windows.Forms.NumericUpDown();
            label4 = new System.Windows.Forms.Label();
            numEdgeWidth = new System.Windows.Forms.NumericUpDown();
            label6 = new System.Windows.Forms.Label();
            labelThresh1 = new System.Windows.Forms.Label();
            label5 = new System.Windows.Forms.Label();
            trackBarThresh1 = new System.Windows.Forms.TrackBar();
            button2 = new System.Windows.Forms.Button();
            numBoardBrightness = new System.Windows.Forms.NumericUpDown();
            numBoardDark = new System.Windows.Forms.NumericUpDown();
            labelMaskThresh = new System.Windows.Forms.Label();
            label1 = new System.Windows.Forms.Label();
            labelThresh2 = new System.Windows.Forms.Label();
            label2 = new System.Windows.Forms.Label();
            label3 = new System.Windows.Forms.Label();
            label9 = new System.Windows.Forms.Label();
            trackBarThresh2 = new System.Windows.Forms.TrackBar();
            trackBarMaskThresh = new System.Windows.Forms.TrackBar();
            button3 = new System.Windows.Forms.Button();
            button1 = new System.Windows.Forms.Button();
            cbRemoveResidualAtExtendBorder = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)pictureBox1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)trackBarOpacity).BeginInit();
            tabControl1.SuspendLayout();
            tabPage2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)numThreshBlank).BeginInit();
            ((System.ComponentModel.ISupportInitialize)numEdgeWidth).BeginInit();
            ((System.ComponentModel.ISupportInitialize)trackBarThresh1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)numBoardBrightness).BeginInit();
            ((System.ComponentModel.ISupportInitialize)numBoardDark).BeginInit();
            ((System.ComponentModel.ISupportInitialize)trackBarThresh2).BeginInit();
            ((System.ComponentModel.ISupportInitialize)trackBarMaskThresh).BeginInit();
            SuspendLayout();
            // 
            // canvasPanel1
            // 
            canvasPanel1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            canvasPanel1.ChangeScaleOnMouseWheel = true;
            canvasPanel1.EnableShortcutKeys = true;
            canvasPanel1.InvalidateOnMouseMoving = true;
            canvasPanel1.Location = new System.Drawing.Point(12, 12);
            canvasPanel1.Name = "canvasPanel1";
            canvasPanel1.ScaleLevel = new SysaLix.EasyCanvas.WindowsForms.DefaultScaleLevel();
            canvasPanel1.Size = new System.Drawing.Size(935, 791);
            canvasPanel1.TabIndex = 8;
            // 
            // colorDialog1
            // 
            // 
            // colorDialog2
            // 
            // 
            // pictureBox1
            // 
            pictureBox1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            pictureBox1.BackColor = System.Drawing.Color.White;
            pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            pictureBox1.Location = new System.Drawing.Point(1041, 30);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new System.Drawing.Size(56, 26);
            pictureBox1.TabIndex = 10;
            pictureBox1.TabStop = false;
            // 
            // label7
            // 
            label7.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            label7.AutoSize = true;
            label7.Location = new System.Drawing.Point(981, 38);
            label7.Name = "label7";
            label7.Size = new System.Drawing.Size(53, 12);
            label7.TabIndex = 9;
            label7.Text = "选区颜色";
            // 
            // label8
            // 
            label8.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            label8.AutoSize = true;
            label8.Location = new System.Drawing.Point(969, 82);
            label8.Name = "label8";
            label8.Size = new System.Drawing.Size(65, 12);
            label8.TabIndex = 12;
            label8.Text = "选区透明度";
            label8.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // trackBarOpacity
            // 
            trackBarOpacity.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            trackBarOpacity.AutoSize = false;
            trackBarOpacity.Location = new System.Drawing.Point(1041, 74);
            trackBarOpacity.Maximum = 255;
            trackBarOpacity.Name = "trackBarOpacity";
            trackBarOpacity.Size = new System.Drawing.Size(184, 25);
            trackBarOpacity.TabIndex = 13;
            trackBarOpacity.TickStyle = System.Windows.Forms.TickStyle.None;
            trackBarOpacity.Value = 255;
            // 
            // tabControl1
            // 
            tabControl1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            tabControl1.Controls.Add(tabPage2);
            tabControl1.Location = new System.Drawing.Point(953, 114);
            tabControl1.Name = "tabControl1";
            tabControl1.SelectedIndex = 0;
            tabControl1.Size = new System.Drawing.Size(286, 642);
            tabControl1.TabIndex = 14;
            // 
            // tabPage2
            // 
            tabPage2.Controls.Add(cbRemoveResidualAtExtendBorder);
            tabPage2.Controls.Add(cbKeepWeekResidual);
            tabPage2.Controls.Add(label10);
            tabPage2.Controls.Add(comboBox1);
            tabPage2.Controls.Add(button4);
            tabPage2.Controls.Add(numThreshBlank);
            tabPage2.Controls.Add(label4);
            tabPage2.Controls.Add(numEdgeWidth);
            tabPage2.Controls.Add(label6);
            tabPage2.Controls.Add(labelThresh1);
            tabPage2.Controls.Add(label5);
            tabPage2.Controls.Add(trackBarThresh1);
            tabPage2.Controls.Add(button2);
            tabPage2.Controls.Add(numBoardBrightness);
            tabPage2.Controls.Add(numBoardDark);
            tabPage2.Controls.Add(labelMaskThresh);
            tabPage2.Controls.Add(label1);
            tabPage2.Controls.Add(labelThresh2);
            tabPage2.Controls.Add(label2);
            tabPage2.Controls.Add(label3);
            tabPage2.Controls.Add(label9);
            tabPage2.Controls.Add(trackBarThresh2);
            tabPage2.Controls.Add(trackBarMaskThresh);
            tabPage2.Location = new System.Drawing.Point(4, 22);
            tabPage2.Name = "tabPage2";
            tabPage2.Padding = new System.Windows.Forms.Padding(3);
            tabPage2.Size = new System.Drawing.Size(278, 616);
            tabPage2.TabIndex = 1;
            tabPage2.Text = "灰度阈值";
            tabPage2.UseVisualStyleBackColor = true;
            // 
            // cbKeepWeekResidual
            // 
            cbKeepWeekResidual.AutoSize = true;
            cbKeepWeekResidual.Location = new System.Drawing.Point(32, 395);
            cbKeepWeekResidual.Name = "cbKeepWeekResidual";
            cbKeepWeekResidual.Size = new System.Drawing.Size(108, 16);
            cbKeepWeekResidual.TabIndex = 33;
            cbKeepWeekResidual.Text = "检测基板弱残铜";
            cbKeepWeekResidual.UseVisualStyleBackColor = true;
            // 
            // label10
            // 
            label10.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            label10.AutoSize = true;
            label10.Font = new System.Drawing.Font("宋体", 10F);
            label10.Location = new System.Drawing.Point(23, 32);
            label10.Name = "label10";
            label10.Size = new System.Drawing.Size(63, 14);
            label10.TabIndex = 32;
            label10.Text = "色彩通道";
            label10.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // comboBox1
            // 
            comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            comboBox1.FormattingEnabled = true;
            comboBox1.Items.AddRange(new object[] { "B", "G", "R", "R-B", "R-G", "R-G+B" });
            comboBox1.Location = new System.Drawing.Point(94, 29);
            comboBox1.Name = "comboBox1";
            comboBox1.Size = new System.Drawing.Size(152, 20);
            comboBox1.TabIndex = 31;
            // 
            // button4
            // 
            button4.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            button4.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            button4.BackColor = System.Drawing.Color.Brown;
            button4.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            button4.ForeColor = System.Drawing.Color.White;
            button4.Location = new System.Drawing.Point(161, 131);
            button4.Margin = new System.Windows.Forms.Padding(2);
            button4.Name = "button4";
            button4.Size = new System.Drawing.Size(83, 23);
            button4.TabIndex = 26;
            button4.Text = "设置";
            button4.UseVisualStyleBackColor = false;
            button4.Click += button4_Click;
            // 
            // numThreshBlank
            // 
            numThreshBlank.Enabled = false;

            numThreshBlank.Location = new System.Drawing.Point(92, 131);
            numThreshBlank.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
            numThreshBlank.Name = "numThreshBlank";
            numThreshBlank.Size = new System.Drawing.Size(64, 21);
            numThreshBlank.TabIndex = 25;
            numThreshBlank.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // label4
            // 
            label4.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            label4.AutoSize = true;
            label4.Font = new System.Drawing.Font("宋体", 10F);
            label4.Location = new System.Drawing.Point(23, 134);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(63, 14);
            label4.TabIndex = 24;
            label4.Text = "背景阈值";
            label4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // numEdgeWidth
            // 
            numEdgeWidth.Location = new System.Drawing.Point(93, 358);
            numEdgeWidth.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
            numEdgeWidth.Name = "numEdgeWidth";
            numEdgeWidth.Size = new System.Drawing.Size(66, 21);
            numEdgeWidth.TabIndex = 23;
            numEdgeWidth.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            numEdgeWidth.Value = new decimal(new int[] { 10, 0, 0, 0 });
            // 
            // label6
            // 
            label6.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            label6.AutoSize = true;
            label6.Font = new System.Drawing.Font("宋体", 10F);
            label6.Location = new System.Drawing.Point(24, 361);
            label6.Name = "label6";
            label6.Size = new System.Drawing.Size(63, 14);
            label6.TabIndex = 22;
            label6.Text = "边界宽度";
            label6.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // labelThresh1
            // 
            labelThresh1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            labelThresh1.AutoSize = true;
            labelThresh1.Font = new System.Drawing.Font("宋体", 10F);
            labelThresh1.Location = new System.Drawing.Point(252, 300);
            labelThresh1.Name = "labelThresh1";
            labelThresh1.Size = new System.Drawing.Size(14, 14);
            labelThresh1.TabIndex = 19;
            labelThresh1.Text = "-";
            labelThresh1.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // label5
            // 
            label5.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            label5.AutoSize = true;
            label5.Font = new System.Drawing.Font("宋体", 10F);
            label5.Location = new System.Drawing.Point(9, 299);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(77, 14);
            label5.TabIndex = 20;
            label5.Text = "主铜面阈值";
            label5.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // trackBarThresh1
            // 
            trackBarThresh1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            trackBarThresh1.AutoSize = false;
            trackBarThresh1.LargeChange = 20;
            trackBarThresh1.Location = new System.Drawing.Point(93, 296);
            trackBarThresh1.Maximum = 1000;
            trackBarThresh1.Name = "trackBarThresh1";
            trackBarThresh1.Size = new System.Drawing.Size(153, 25);
            trackBarThresh1.TabIndex = 21;
            trackBarThresh1.TickStyle = System.Windows.Forms.TickStyle.None;
            trackBarThresh1.Value = 1000;
            // 
            // button2
            // 
            button2.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            button2.BackColor = System.Drawing.Color.Brown;
            button2.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            button2.ForeColor = System.Drawing.Color.White;
            button2.Location = new System.Drawing.Point(161, 156);
            button2.Margin = new System.Windows.Forms.Padding(2);
            button2.Name = "button2";
            button2.Size = new System.Drawing.Size(83, 50);
            button2.TabIndex = 18;
            button2.Text = "获取";
            button2.UseVisualStyleBackColor = false;
            button2.Click += button2_Click;
            // 
            // numBoardBrightness
            // 
            numBoardBrightness.Location = new System.Drawing.Point(91, 185);
            numBoardBrightness.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
            numBoardBrightness.Name = "numBoardBrightness";
            numBoardBrightness.Size = new System.Drawing.Size(64, 21);
            numBoardBrightness.TabIndex = 16;
            numBoardBrightness.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // numBoardDark
            // 
            numBoardDark.Location = new System.Drawing.Point(91, 158);
            numBoardDark.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
            numBoardDark.Name = "numBoardDark";
            numBoardDark.Size = new System.Drawing.Size(64, 21);
            numBoardDark.TabIndex = 16;
            numBoardDark.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // labelMaskThresh
            // 
            labelMaskThresh.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            labelMaskThresh.AutoSize = true;
            labelMaskThresh.Font = new System.Drawing.Font("宋体", 10F);
            labelMaskThresh.Location = new System.Drawing.Point(250, 105);
            labelMaskThresh.Name = "labelMaskThresh";
            labelMaskThresh.Size = new System.Drawing.Size(14, 14);
            labelMaskThresh.TabIndex = 14;
            labelMaskThresh.Text = "-";
            labelMaskThresh.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // label1
            // 
            label1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            label1.AutoSize = true;
            label1.Font = new System.Drawing.Font("宋体", 10F);
            label1.Location = new System.Drawing.Point(22, 188);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(63, 14);
            label1.TabIndex = 14;
            label1.Text = "铜面亮度";
            label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // labelThresh2
            // 
            labelThresh2.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            labelThresh2.AutoSize = true;
            labelThresh2.Font = new System.Drawing.Font("宋体", 10F);
            labelThresh2.Location = new System.Drawing.Point(251, 329);
            labelThresh2.Name = "labelThresh2";
            labelThresh2.Size = new System.Drawing.Size(14, 14);
            labelThresh2.TabIndex = 14;
            labelThresh2.Text = "-";
            labelThresh2.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // label2
            // 
            label2.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            label2.AutoSize = true;
            label2.Font = new System.Drawing.Font("宋体", 10F);
            label2.Location = new System.Drawing.Point(22, 161);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(63, 14);
            label2.TabIndex = 14;
            label2.Text = "基板亮度";
            label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label3
            // 
            label3.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            label3.AutoSize = true;
            label3.Font = new System.Drawing.Font("宋体", 10F);
            label3.Location = new System.Drawing.Point(9, 330);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(77, 14);
            label3.TabIndex = 14;
            label3.Text = "弱瑕疵阈值";
            label3.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // label9
            // 
            label9.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            label9.AutoSize = true;
            label9.Font = new System.Drawing.Font("宋体", 10F);
            label9.Location = new System.Drawing.Point(22, 105);
            label9.Name = "label9";
            label9.Size = new System.Drawing.Size(63, 14);
            label9.TabIndex = 14;
            label9.Text = "遮罩阈值";
            label9.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // trackBarThresh2
            // 
            trackBarThresh2.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            trackBarThresh2.AutoSize = false;
            trackBarThresh2.LargeChange = 100;
            trackBarThresh2.Location = new System.Drawing.Point(93, 327);
            trackBarThresh2.Maximum = 1000;
            trackBarThresh2.Name = "trackBarThresh2";
            trackBarThresh2.Size = new System.Drawing.Size(153, 25);
            trackBarThresh2.TabIndex = 15;
            trackBarThresh2.TickStyle = System.Windows.Forms.TickStyle.None;
            trackBarThresh2.Value = 1000;
            // 
            // trackBarMaskThresh
            // 
            trackBarMaskThresh.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            trackBarMaskThresh.AutoSize = false;
            trackBarMaskThresh.Location = new System.Drawing.Point(91, 100);
            trackBarMaskThresh.Maximum = 255;
            trackBarMaskThresh.Name = "trackBarMaskThresh";
            trackBarMaskThresh.Size = new System.Drawing.Size(153, 25);
            trackBarMaskThresh.TabIndex = 15;
            trackBarMaskThresh.TickStyle = System.Windows.Forms.TickStyle.None;
            // 
            // button3
            // 
            button3.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            button3.BackColor = System.Drawing.Color.IndianRed;
            button3.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            button3.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            button3.ForeColor = System.Drawing.Color.White;
            button3.Location = new System.Drawing.Point(1118, 761);
            button3.Margin = new System.Windows.Forms.Padding(2);
            button3.Name = "button3";
            button3.Size = new System.Drawing.Size(107, 42);
            button3.TabIndex = 17;
            button3.Text = "取消";
            button3.UseVisualStyleBackColor = false;
            // 
            // button1
            // 
            button1.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            button1.BackColor = System.Drawing.Color.Brown;
            button1.DialogResult = System.Windows.Forms.DialogResult.OK;
            button1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            button1.ForeColor = System.Drawing.Color.White;
            button1.Location = new System.Drawing.Point(1007, 761);
            button1.Margin = new System.Windows.Forms.Padding(2);
            button1.Name = "button1";
            button1.Size = new System.Drawing.Size(107, 42);
            button1.TabIndex = 16;
            button1.Text = "确定";
            button1.UseVisualStyleBackColor = false;
            // 
            // cbRemoveResidualAtExtendBorder
            // 
            cbRemoveResidualAtExtendBorder.AutoSize = true;
            cbRemoveResidualAtExtendBorder.Location = new System.Drawing.Point(165, 362);
            cbRemoveResidualAtExtendBorder.Name = "cbRemoveResidualAtExtendBorder";
            cbRemoveResidualAtExtendBorder.Size = new System.Drawing.Size(96, 16);
            cbRemoveResidualAtExtendBorder.TabIndex = 34;
            cbRemoveResidualAtExtendBorder.Text = "忽略边界残铜";
            cbRemoveResidualAtExtendBorder.UseVisualStyleBackColor = true;
            // 
            // FormThresh
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackColor = System.Drawing.Color.White;
            ClientSize = new System.Drawing.Size(1243, 815);
            Controls.Add(button3);
            Controls.Add(button1);
            Controls.Add(tabControl1);
            Controls.Add(label8);
            Controls.Add(pictureBox1);
            Controls.Add(label7);
            Controls.Add(trackBarOpacity);
            Controls.Add(canvasPanel1);
            ForeColor = System.Drawing.Color.Black;
            MinimumSize = new System.Drawing.Size(800, 630);
            Name = "FormThresh";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "色彩范围定义";
            ((System.ComponentModel.ISupportInitialize)pictureBox1).EndInit();
            ((System.ComponentModel.ISupportInitialize)trackBarOpacity).EndInit();
            tabControl1.ResumeLayout(false);
            tabPage2.ResumeLayout(false);
            tabPage2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)numThreshBlank).EndInit();
            ((System.ComponentModel.ISupportInitialize)numEdgeWidth).EndInit();
            ((System.ComponentModel.ISupportInitialize)trackBarThresh1).EndInit();
            ((System.ComponentModel.ISupportInitialize)numBoardBrightness).EndInit();
            ((System.ComponentModel.ISupportInitialize)numBoardDark).EndInit();
            ((System.ComponentModel.ISupportInitialize)trackBarThresh2).EndInit();
            ((System.ComponentModel.ISupportInitialize)trackBarMaskThresh).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }

}
