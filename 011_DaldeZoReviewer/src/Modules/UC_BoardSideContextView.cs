/*
 * A WinForms control for reviewing one board side: a paged flaw list on the left, and two canvases
 * on the right that both show the same CAD thumbnail. Bind attaches a BoardSideViewModel. From
 * then on, hovering a list item or changing page calls UpdateDisplay, which moves a lime cross
 * marker on both canvases to that item's global CAD position. The toolbar sets the operation mode,
 * goes back a page, bulk-sets or inverts results on the current page, and confirms the page. Once
 * the view model allows it, confirming also commits, and a successful commit raises
 * BoardSideCommit.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using SysaLix.Imaging;
using SysaLix.EasyCanvas;
using SysaLix.EasyCanvas.Overlays;
using SysaLix.EasyCanvas.WindowsForms;
using SysaLix.Imaging.GDI;
using SysaLix.Imaging.EasyCanvas;
using SysaLix.Imaging.PixelMapper.Gray8U;
using SysaLix.Briterio.WindowsForms;

using DaldeZo.Reviewer.Core;
using DaldeZo.Reviewer.Controls;


namespace DaldeZo.Reviewer.Modules
{
    class UC_BoardSideContextView : UserControl
    {
        #region Private Fields

        /// <summary>
        /// Aliases of the designer panels' canvases, taken after InitializeComponent. Canvas 2 is
        /// kept at a fixed zoom and re-centred on each item; canvas 3 is fitted to the whole
        /// thumbnail once in Bind.
        /// </summary>
        private readonly Canvas _canvas2;
        private readonly Canvas _canvas3;

        private readonly ImageDisplay _imageDisplay2;
        private readonly ImageDisplay _imageDisplay3;

        /// <summary>
        /// One gray-level-to-color mapper shared by both image displays, so both canvases render
        /// the thumbnail identically.
        /// </summary>
        private readonly PaletteMapper _paletteMapper;

        private readonly CrossMarker _crossMark2;
        private readonly CrossMarker _crossMark3;

        /// <summary>
        /// Null until Bind is called; every handler checks it before touching the view model.
        /// </summary>
        private BoardSideViewModel _currentBoardViewModel;


        #endregion

        #region Constructor

        public UC_BoardSideContextView()
        {
            InitializeComponent();

            // Panels must already exist, so this has to follow InitializeComponent.
            _canvas2 = canvasPanel2.Canvas;
            _canvas3 = canvasPanel3.Canvas;

            _crossMark2 = new CrossMarker() { Visible = false, Color = Color.Lime };
            _imageDisplay2 = new ImageDisplay();
            _canvas2.Background.Add(_imageDisplay2);
            _canvas2.Overlays.Add(_crossMark2);

            _imageDisplay3 = new ImageDisplay();
            _canvas3.Background.Add(_imageDisplay3);

            _crossMark3 = new CrossMarker() { Visible = false, Color = Color.Lime };
            _canvas3.Overlays.Add(_crossMark3);

            uC_FlawViewPage1.ItemHoverChanged += UC_FlawViewPage1_ItemHoverChanged;


            // Identity grayscale palette: index i maps to opaque gray (i, i, i). The assignments
            // below then recolor a few specific levels, and all other levels stay gray.
            var palette = new BGRA_8U[256];
            for (int i = 0; i < palette.Length; i++) palette[i] = new BGRA_8U((byte)i, (byte)i, (byte)i, 255);
            palette[0x00] = Color.FromArgb(42, 32, 28).ToBGRA_8U();

            palette[0x96] = Color.FromArgb(150, 150, 150).ToBGRA_8U();
            palette[0x97] = Color.FromArgb(150, 150, 150).ToBGRA_8U();

            palette[0xA0] = Color.FromArgb(230, 164, 114).ToBGRA_8U();
            palette[0xAA] = Color.FromArgb(230, 164, 114).ToBGRA_8U();
            palette[0xB4] = Color.FromArgb(230, 164, 114).ToBGRA_8U();
            palette[0xFF] = Color.FromArgb(230, 164, 114).ToBGRA_8U();

            _paletteMapper = new PaletteMapper(palette);


            // Always false here because no view model is bound yet; Bind re-enables it.
            toolStripComboBox1.Enabled = _currentBoardViewModel != null;
            // The item order must match the OperationMode enum values, because the handler casts
            // SelectedIndex straight to that enum.
            toolStripComboBox1.Items.Add("假点排除模式");
            toolStripComboBox1.Items.Add("真点确认模式");
            toolStripComboBox1.SelectedIndexChanged += (sender, args) =>
            {
                if (_currentBoardViewModel == null) return;
                _currentBoardViewModel.OperationMode = (OperationMode)toolStripComboBox1.SelectedIndex;
                // Changing mode restarts paging at the first page before the list is redrawn.
                _currentBoardViewModel.PageList.PageIndex = 0;
                uC_FlawViewPage1.Refresh();
            };

            // With nothing bound, this only hides the page label.
            UpdateDisplay();
        }


        #endregion

        #region Public Event(s)

        /// <summary>
        /// Raised only after Commit succeeds in the confirm-page handler.
        /// </summary>
        public event EventHandler BoardSideCommit;

        #endregion

        #region Ctrl Event Handler(s)

        private void UC_FlawViewPage1_ItemHoverChanged(object sender, EventArgs e)
        {
            UpdateDisplay();
        }

        #endregion

        #region Public Method(s)

        /// <summary>
        /// Replaces any previously bound view model, disposing it and detaching its page handler,
        /// then wires the new one into the list, the mode box and both canvases.
        /// </summary>
        public void Bind(BoardSideViewModel currentBoardViewModel)
        {
            if (_currentBoardViewModel != null)
            {
                _currentBoardViewModel.Dispose();
                _currentBoardViewModel.PageList.PageIndexChanged -= PageListOnPageIndexChanged;
            }

            _currentBoardViewModel = currentBoardViewModel;

            _currentBoardViewModel.PageList.PageIndexChanged += PageListOnPageIndexChanged;


            toolStripComboBox1.Enabled = _currentBoardViewModel != null;
            // If this changes the index, the SelectedIndexChanged handler runs now that the view
            // model is set, resets PageIndex to 0 and refreshes the list.
            toolStripComboBox1.SelectedIndex = (int)_currentBoardViewModel.OperationMode;



            uC_FlawViewPage1.Bind(_currentBoardViewModel.PageList, currentBoardViewModel);


            // Both displays load from the same bitmap inside the using block, because it is
            // disposed as soon as the block ends. If no thumbnail is returned, the canvases keep
            // whatever they showed before.
            if (_currentBoardViewModel.GetCadThumbnail(out var bmpData).Success)
            {
                using (bmpData)
                {
                    _imageDisplay2.LoadImage(_canvas2.RenderTarget, bmpData, _paletteMapper);
                    // The display range is the bitmap rectangle scaled by 10; for example, a
                    // 200x100 thumbnail spans 2000x1000 canvas units.
                    _imageDisplay2.DisplayRange = bmpData.GetRectangle().ScaleF(10);

                    _canvas2.Scale = 0.1f;
                    _canvas2.ViewPort.MoveViewToPoint(_imageDisplay2.DisplayRange.GetCenterF(), _canvas2.ViewPort.GetCtrlCenter());
                    _canvas2.Invalidate();


                    _imageDisplay3.LoadImage(_canvas3.RenderTarget, bmpData, _paletteMapper);
                    _imageDisplay3.DisplayRange = bmpData.GetRectangle().ScaleF(10);

                    var displayRange = _imageDisplay3.DisplayRange;
                    // Canvas 3 is fitted to the whole range rather than given a fixed scale, so it
                    // shows the entire board side.
                    _canvas3.ViewPort.FitContentView(displayRange);
                    _canvas3.ViewPort.MoveViewToPoint(displayRange.GetCenterF(), _canvas3.ViewPort.GetCtrlCenter());
                    _canvas3.Invalidate();
                }
            }

            UpdateDisplay();
        }

        #endregion

        #region Event Handler(s)

        private void PageListOnPageIndexChanged(object sender, EventArgs e)
        {
            UpdateDisplay();
        }

        #endregion

        #region Private Method(s)

        /// <summary>
        /// Refreshes the page label and moves both cross markers to the hovered item. When nothing
        /// is hovered it falls back to the first item on the current page, and it hides the canvas
        /// 2 marker when the list is empty.
        /// </summary>
        private void UpdateDisplay()
        {
            var pageList = _currentBoardViewModel?.PageList;

            if (pageList == null)
            {
                toolStripLabel5.Visible = false;
                return;
            }

            // PageIndex is zero-based, so index 0 of 3 pages reads as page 1 of 3.
            toolStripLabel5.Text = $"第 {pageList.PageIndex + 1} 页 / 共 {pageList.TotalPages} 页";
            toolStripLabel5.Visible = true;

            var item = uC_FlawViewPage1.HoverItem;

            // When the list is empty there is nothing to mark; the canvas 3 marker and the
            // back-button state are left as they were.
            if (item == null && pageList.TotalCount < 1)
            {
                _crossMark2.Visible = false;
                _canvas2.Invalidate();
                return;
            }

            if (item == null)
            {
                item = pageList.PageItems[0];

            }

            _crossMark2.Visible = true;
            _crossMark2.Location = item.Item.GlobalCADPos;
            // Resets any mouse-wheel zoom the user applied, so each item is shown at the same
            // magnification.
            _canvas2.Scale = 0.1f;
            _canvas2.ViewPort.MoveViewToPoint(item.Item.GlobalCADPos, _canvas2.ViewPort.GetCtrlCenter());
            _canvas2.Invalidate();

            _crossMark3.Visible = true;
            _crossMark3.Location = item.Item.GlobalCADPos;
            _canvas3.Invalidate();

            // The back button is usable only past the first page.
            toolStripButton4.Enabled = pageList.PageIndex > 0;
        }

        private void toolStripButton4_Click(object sender, EventArgs e)
        {
            if (_currentBoardViewModel == null) return;

            _currentBoardViewModel.PageList.PreviousPage();
        }

        /// <summary>
        /// Confirms the current page first and shows the returned message on failure. It asks
        /// before committing only when the view model reports, through canCommit, that committing
        /// is possible.
        /// </summary>
        private void toolStripButton5_Click(object sender, EventArgs e)
        {
            if (_currentBoardViewModel == null) return;

            var result = _currentBoardViewModel.ConfirmCurrentPage(out var canCommit);
            if (!result)
            {
                DialogHelper.Alert(result.Message, "注意");
                return;
            }

            if (!canCommit) return;

            if (!DialogHelper.Confirm("是否提交本次确认结果？", "确认")) return;

            result = _currentBoardViewModel.Commit();
            if (!result)
            {
                DialogHelper.Error("提交失败：" + result.Message, "错误");
            }
            else
            {
                OnBoardSideCommit();
            }

        }

        private void timer1_Tick(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Marks every item on the current page only, not on other pages, as NG.
        /// </summary>
        private void toolStripSplitButton1_Click(object sender, EventArgs e)
        {
            if (_currentBoardViewModel == null) return;
            foreach (var itemView in _currentBoardViewModel.PageList.PageItems)
            {
                itemView.ResultType = ResultType.NG;
            }

            uC_FlawViewPage1.Refresh();
        }

        /// <summary>
        /// Inverts each current-page item. Ignore is first resolved to the view model's
        /// DefaultResult; for example, Ignore with DefaultResult OK becomes NG. Any resolved value
        /// other than OK becomes OK.
        /// </summary>
        private void toolStripButton1_Click(object sender, EventArgs e)
        {
            if (_currentBoardViewModel == null) return;
            foreach (var itemView in _currentBoardViewModel.PageList.PageItems)
            {
                var realResult = itemView.ResultType == ResultType.Ignore ? _currentBoardViewModel.DefaultResult : itemView.ResultType;
                itemView.ResultType = realResult == ResultType.OK ? ResultType.NG : ResultType.OK;
            }

            uC_FlawViewPage1.Refresh();
        }

        /// <summary>
        /// Marks every item on the current page as OK.
        /// </summary>
        private void toolStripButton2_Click(object sender, EventArgs e)
        {
            if (_currentBoardViewModel == null) return;
            foreach (var itemView in _currentBoardViewModel.PageList.PageItems)
            {
                itemView.ResultType = ResultType.OK;
            }

            uC_FlawViewPage1.Refresh();
        }

        #endregion

        #region Event Trigger(s)

        protected virtual void OnBoardSideCommit()
        {
            BoardSideCommit?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Component Designer generated code

        private System.ComponentModel.IContainer components = null;

        private SplitContainer splitContainer2;
        private UC_FlawViewPage uC_FlawViewPage1;
        private ToolStrip toolStrip2;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripLabel toolStripLabel1;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStrip toolStrip1;
        private ToolStripSeparator toolStripSeparator9;
        private ToolStripSeparator toolStripSeparator10;
        private ToolStripLabel toolStripLabel5;
        private ToolStripSeparator toolStripSeparator12;
        private SplitContainer splitContainer3;
        private CanvasPanel canvasPanel2;
        private ToolStrip toolStrip3;
        private ToolStripSeparator toolStripSeparator7;
        private ToolStripLabel toolStripLabel3;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStrip toolStrip6;
        private CanvasPanel canvasPanel3;
        private ToolStrip toolStrip4;
        private ToolStripSeparator toolStripSeparator8;
        private ToolStripLabel toolStripLabel2;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripButton toolStripButton5;
        private ToolStripButton toolStripButton4;
        private Timer timer1;
        private ToolStripComboBox toolStripComboBox1;
        private ToolStripLabel toolStripLabel4;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripButton toolStripSplitButton1;
        private ToolStripButton toolStripButton1;
        private ToolStripButton toolStripButton2;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: the left split panel holds the flaw list with a top action toolbar and
        /// a bottom page-label strip. The right panel splits horizontally into canvasPanel2 above
        /// and canvasPanel3 below, each with its own title strip.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            DefaultScaleLevel defaultScaleLevel1 = new DefaultScaleLevel();
            DefaultScaleLevel defaultScaleLevel2 = new DefaultScaleLevel();
            this.splitContainer2 = new SplitContainer();
            this.uC_FlawViewPage1 = new UC_FlawViewPage();
            this.toolStrip2 = new ToolStrip();
            this.toolStripSeparator4 = new ToolStripSeparator();
            this.toolStripLabel1 = new ToolStripLabel();
            this.toolStripSeparator3 = new ToolStripSeparator();
            this.toolStripButton5 = new ToolStripButton();
            this.toolStripButton4 = new ToolStripButton();
            this.toolStripLabel4 = new ToolStripLabel();
            this.toolStripComboBox1 = new ToolStripComboBox();
            this.toolStripSeparator5 = new ToolStripSeparator();
            this.toolStripSplitButton1 = new ToolStripButton();
            this.toolStripButton2 = new ToolStripButton();
            this.toolStripButton1 = new ToolStripButton();
            this.toolStrip1 = new ToolStrip();
            this.toolStripSeparator9 = new ToolStripSeparator();
            this.toolStripSeparator10 = new ToolStripSeparator();
            this.toolStripLabel5 = new ToolStripLabel();
            this.toolStripSeparator12 = new ToolStripSeparator();
            this.splitContainer3 = new SplitContainer();
            this.canvasPanel2 = new CanvasPanel();
            this.toolStrip3 = new ToolStrip();
            this.toolStripSeparator7 = new ToolStripSeparator();
            this.toolStripLabel3 = new ToolStripLabel();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.canvasPanel3 = new CanvasPanel();
            this.toolStrip6 = new ToolStrip();
            this.toolStrip4 = new ToolStrip();
            this.toolStripSeparator8 = new ToolStripSeparator();
            this.toolStripLabel2 = new ToolStripLabel();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.timer1 = new Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).BeginInit();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.toolStrip2.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer3)).BeginInit();
            this.splitContainer3.Panel1.SuspendLayout();
            this.splitContainer3.Panel2.SuspendLayout();
            this.splitContainer3.SuspendLayout();
            this.toolStrip3.SuspendLayout();
            this.toolStrip4.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = DockStyle.Fill;
            this.splitContainer2.Location = new Point(0, 0);
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Panel1.Controls.Add(this.uC_FlawViewPage1);
            this.splitContainer2.Panel1.Controls.Add(this.toolStrip2);
            this.splitContainer2.Panel1.Controls.Add(this.toolStrip1);
            this.splitContainer2.Panel2.Controls.Add(this.splitContainer3);
            this.splitContainer2.Size = new Size(1104, 685);
            this.splitContainer2.SplitterDistance = 759;
            this.splitContainer2.TabIndex = 5;
            // 
            // uC_FlawViewPage1
            // 
            this.uC_FlawViewPage1.Dock = DockStyle.Fill;
            this.uC_FlawViewPage1.Location = new Point(0, 25);
            this.uC_FlawViewPage1.Margin = new Padding(0);
            this.uC_FlawViewPage1.Name = "uC_FlawViewPage1";
            this.uC_FlawViewPage1.Size = new Size(759, 635);
            this.uC_FlawViewPage1.TabIndex = 6;
            // 
            // toolStrip2
            // 
            this.toolStrip2.BackColor = Color.WhiteSmoke;
            this.toolStrip2.GripStyle = ToolStripGripStyle.Hidden;
            this.toolStrip2.Items.AddRange(new ToolStripItem[] {
                this.toolStripSeparator4,
                this.toolStripLabel1,
                this.toolStripSeparator3,
                this.toolStripButton5,
                this.toolStripButton4,
                this.toolStripLabel4,
                this.toolStripComboBox1,
                this.toolStripSeparator5,
                this.toolStripSplitButton1,
                this.toolStripButton2,
                this.toolStripButton1});
            this.toolStrip2.Location = new Point(0, 0);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.RenderMode = ToolStripRenderMode.System;
            this.toolStrip2.Size = new Size(759, 25);
            this.toolStrip2.TabIndex = 4;
            this.toolStrip2.Text = "toolStrip2";
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new Size(6, 25);
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Image = global::DaldeZo.Reviewer.Properties.Resources.images_miscellaneous_windows_16x16;
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new Size(84, 22);
            this.toolStripLabel1.Text = "缺陷点视图";
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new Size(6, 25);
            // 
            // toolStripButton5
            // 
            this.toolStripButton5.Alignment = ToolStripItemAlignment.Right;
            this.toolStripButton5.Image = global::DaldeZo.Reviewer.Properties.Resources.images_actions_apply_16x16;
            this.toolStripButton5.ImageTransparentColor = Color.Magenta;
            this.toolStripButton5.Name = "toolStripButton5";
            this.toolStripButton5.Size = new Size(88, 22);
            this.toolStripButton5.Text = "确认当前页";
            this.toolStripButton5.Click += new EventHandler(this.toolStripButton5_Click);
            // 
            // toolStripButton4
            // 
            this.toolStripButton4.Alignment = ToolStripItemAlignment.Right;
            this.toolStripButton4.Image = global::DaldeZo.Reviewer.Properties.Resources.images_arrows_first_16x16;
            this.toolStripButton4.ImageTransparentColor = Color.Magenta;
            this.toolStripButton4.Name = "toolStripButton4";
            this.toolStripButton4.Size = new Size(73, 22);
            this.toolStripButton4.Text = "<上一页";
            this.toolStripButton4.Click += new EventHandler(this.toolStripButton4_Click);
            // 
            // toolStripLabel4
            // 
            this.toolStripLabel4.Name = "toolStripLabel4";
            this.toolStripLabel4.Size = new Size(56, 22);
            this.toolStripLabel4.Text = "操作模式";
            // 
            // toolStripComboBox1
            // 
            this.toolStripComboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
            this.toolStripComboBox1.Name = "toolStripComboBox1";
            this.toolStripComboBox1.Size = new Size(121, 25);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new Size(6, 25);
            // 
            // toolStripSplitButton1
            // 
            this.toolStripSplitButton1.Image = global::DaldeZo.Reviewer.Properties.Resources.images_conditional_formatting_iconsetredtoblack4_16x16;
            this.toolStripSplitButton1.ImageTransparentColor = Color.Magenta;
            this.toolStripSplitButton1.Name = "toolStripSplitButton1";
            this.toolStripSplitButton1.Size = new Size(76, 22);
            this.toolStripSplitButton1.Text = "全部真点";
            this.toolStripSplitButton1.Click += new EventHandler(this.toolStripSplitButton1_Click);
            // 
            // toolStripButton2
            // 
            this.toolStripButton2.Image = global::DaldeZo.Reviewer.Properties.Resources.images_conditional_formatting_iconsetsigns3_16x16;
            this.toolStripButton2.ImageTransparentColor = Color.Magenta;
            this.toolStripButton2.Name = "toolStripButton2";
            this.toolStripButton2.Size = new Size(76, 22);
            this.toolStripButton2.Text = "全部假点";
            this.toolStripButton2.Click += new EventHandler(this.toolStripButton2_Click);
            // 
            // toolStripButton1
            // 
            this.toolStripButton1.Image = global::DaldeZo.Reviewer.Properties.Resources.images_actions_convert_16x16;
            this.toolStripButton1.ImageTransparentColor = Color.Magenta;
            this.toolStripButton1.Name = "toolStripButton1";
            this.toolStripButton1.Size = new Size(76, 22);
            this.toolStripButton1.Text = "反转结果";
            this.toolStripButton1.Click += new EventHandler(this.toolStripButton1_Click);
            // 
            // toolStrip1
            // 
            this.toolStrip1.BackColor = Color.WhiteSmoke;
            this.toolStrip1.Dock = DockStyle.Bottom;
            this.toolStrip1.GripStyle = ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new ToolStripItem[] {
                this.toolStripSeparator9,
                this.toolStripSeparator10,
                this.toolStripLabel5,
                this.toolStripSeparator12});
            this.toolStrip1.Location = new Point(0, 660);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.RenderMode = ToolStripRenderMode.System;
            this.toolStrip1.Size = new Size(759, 25);
            this.toolStrip1.TabIndex = 5;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripSeparator9
            // 
            this.toolStripSeparator9.Name = "toolStripSeparator9";
            this.toolStripSeparator9.Size = new Size(6, 25);
            // 
            // toolStripSeparator10
            // 
            this.toolStripSeparator10.Alignment = ToolStripItemAlignment.Right;
            this.toolStripSeparator10.Name = "toolStripSeparator10";
            this.toolStripSeparator10.Size = new Size(6, 25);
            // 
            // toolStripLabel5
            // 
            this.toolStripLabel5.Alignment = ToolStripItemAlignment.Right;
            this.toolStripLabel5.Name = "toolStripLabel5";
            this.toolStripLabel5.Size = new Size(99, 22);
            this.toolStripLabel5.Text = "第 1 页 / 共 3 页";
            // 
            // toolStripSeparator12
            // 
            this.toolStripSeparator12.Alignment = ToolStripItemAlignment.Right;
            this.toolStripSeparator12.Name = "toolStripSeparator12";
            this.toolStripSeparator12.Size = new Size(6, 25);
            // 
            // splitContainer3
            // 
            this.splitContainer3.Dock = DockStyle.Fill;
            this.splitContainer3.Location = new Point(0, 0);
            this.splitContainer3.Name = "splitContainer3";
            this.splitContainer3.Orientation = Orientation.Horizontal;
            this.splitContainer3.Panel1.Controls.Add(this.canvasPanel2);
            this.splitContainer3.Panel1.Controls.Add(this.toolStrip3);
            this.splitContainer3.Panel2.Controls.Add(this.canvasPanel3);
            this.splitContainer3.Panel2.Controls.Add(this.toolStrip6);
            this.splitContainer3.Panel2.Controls.Add(this.toolStrip4);
            this.splitContainer3.Size = new Size(341, 685);
            this.splitContainer3.SplitterDistance = 337;
            this.splitContainer3.TabIndex = 0;
            // 
            // canvasPanel2
            // 
            this.canvasPanel2.ChangeScaleOnMouseWheel = true;
            this.canvasPanel2.Dock = DockStyle.Fill;
            this.canvasPanel2.EnableShortcutKeys = true;
            this.canvasPanel2.InvalidateOnMouseMoving = true;
            this.canvasPanel2.Location = new Point(0, 25);
            this.canvasPanel2.Name = "canvasPanel2";
            this.canvasPanel2.ScaleLevel = defaultScaleLevel1;
            this.canvasPanel2.Size = new Size(341, 312);
            this.canvasPanel2.TabIndex = 4;
            // 
            // toolStrip3
            // 
            this.toolStrip3.BackColor = Color.WhiteSmoke;
            this.toolStrip3.GripStyle = ToolStripGripStyle.Hidden;
            this.toolStrip3.Items.AddRange(new ToolStripItem[] {
                this.toolStripSeparator7,
                this.toolStripLabel3,
                this.toolStripSeparator1});
            this.toolStrip3.Location = new Point(0, 0);
            this.toolStrip3.Name = "toolStrip3";
            this.toolStrip3.RenderMode = ToolStripRenderMode.System;
            this.toolStrip3.Size = new Size(341, 25);
            this.toolStrip3.TabIndex = 3;
            this.toolStrip3.Text = "toolStrip3";
            // 
            // toolStripSeparator7
            // 
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            this.toolStripSeparator7.Size = new Size(6, 25);
            // 
            // toolStripLabel3
            // 
            this.toolStripLabel3.Image = global::DaldeZo.Reviewer.Properties.Resources.images_miscellaneous_windows_16x16;
            this.toolStripLabel3.Name = "toolStripLabel3";
            this.toolStripLabel3.Size = new Size(84, 22);
            this.toolStripLabel3.Text = "局部位置图";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new Size(6, 25);
            // 
            // canvasPanel3
            // 
            this.canvasPanel3.ChangeScaleOnMouseWheel = true;
            this.canvasPanel3.Dock = DockStyle.Fill;
            this.canvasPanel3.EnableShortcutKeys = true;
            this.canvasPanel3.InvalidateOnMouseMoving = true;
            this.canvasPanel3.Location = new Point(0, 25);
            this.canvasPanel3.Name = "canvasPanel3";
            this.canvasPanel3.ScaleLevel = defaultScaleLevel2;
            this.canvasPanel3.Size = new Size(341, 294);
            this.canvasPanel3.TabIndex = 5;
            // 
            // toolStrip6
            // 
            this.toolStrip6.BackColor = Color.WhiteSmoke;
            this.toolStrip6.Dock = DockStyle.Bottom;
            this.toolStrip6.GripStyle = ToolStripGripStyle.Hidden;
            this.toolStrip6.Location = new Point(0, 319);
            this.toolStrip6.Name = "toolStrip6";
            this.toolStrip6.RenderMode = ToolStripRenderMode.System;
            this.toolStrip6.Size = new Size(341, 25);
            this.toolStrip6.TabIndex = 6;
            this.toolStrip6.Text = "toolStrip6";
            // 
            // toolStrip4
            // 
            this.toolStrip4.BackColor = Color.WhiteSmoke;
            this.toolStrip4.GripStyle = ToolStripGripStyle.Hidden;
            this.toolStrip4.Items.AddRange(new ToolStripItem[] {
                this.toolStripSeparator8,
                this.toolStripLabel2,
                this.toolStripSeparator2});
            this.toolStrip4.Location = new Point(0, 0);
            this.toolStrip4.Name = "toolStrip4";
            this.toolStrip4.RenderMode = ToolStripRenderMode.System;
            this.toolStrip4.Size = new Size(341, 25);
            this.toolStrip4.TabIndex = 4;
            this.toolStrip4.Text = "toolStrip4";
            // 
            // toolStripSeparator8
            // 
            this.toolStripSeparator8.Name = "toolStripSeparator8";
            this.toolStripSeparator8.Size = new Size(6, 25);
            // 
            // toolStripLabel2
            // 
            this.toolStripLabel2.Image = global::DaldeZo.Reviewer.Properties.Resources.images_miscellaneous_windows_16x16;
            this.toolStripLabel2.Name = "toolStripLabel2";
            this.toolStripLabel2.Size = new Size(84, 22);
            this.toolStripLabel2.Text = "全局位置图";
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new Size(6, 25);
            // 
            // timer1
            // 
            this.timer1.Interval = 250;
            this.timer1.Tick += new EventHandler(this.timer1_Tick);
            // 
            // UC_BoardSideContextView
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer2);
            this.Name = "UC_BoardSideContextView";
            this.Size = new Size(1104, 685);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel1.PerformLayout();
            this.splitContainer2.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).EndInit();
            this.splitContainer2.ResumeLayout(false);
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.splitContainer3.Panel1.ResumeLayout(false);
            this.splitContainer3.Panel1.PerformLayout();
            this.splitContainer3.Panel2.ResumeLayout(false);
            this.splitContainer3.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer3)).EndInit();
            this.splitContainer3.ResumeLayout(false);
            this.toolStrip3.ResumeLayout(false);
            this.toolStrip3.PerformLayout();
            this.toolStrip4.ResumeLayout(false);
            this.toolStrip4.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

    }
}
