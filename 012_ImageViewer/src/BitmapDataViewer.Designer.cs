using SysaLix.EasyCanvas.WindowsForms;

namespace ImageViewer
{
    partial class BitmapDataViewer
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer? components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            DefaultScaleLevel defaultScaleLevel1 = new DefaultScaleLevel();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BitmapDataViewer));
            this.canvasPanel1 = new CanvasPanel();
            this.toolStrip1 = new ToolStrip();
            this.保存SToolStripButton = new ToolStripButton();
            this.toolStripSeparator = new ToolStripSeparator();
            this.toolStripButton1 = new ToolStripButton();
            this.toolStripButton2 = new ToolStripButton();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.toolStripButton3 = new ToolStripButton();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.toolStripButton4 = new ToolStripButton();
            this.statusStrip1 = new StatusStrip();
            this.toolStripStatusLabel1 = new ToolStripStatusLabel();
            this.labelFull = new ToolStripStatusLabel();
            this.labelView = new ToolStripStatusLabel();
            this.toolStripStatusLabel7 = new ToolStripStatusLabel();
            this.lableScale = new ToolStripStatusLabel();
            this.toolStripStatusLabel3 = new ToolStripStatusLabel();
            this.labalPixelFormat = new ToolStripStatusLabel();
            this.toolStripStatusLabel9 = new ToolStripStatusLabel();
            this.lableDataLength = new ToolStripStatusLabel();
            this.toolStripStatusLabel11 = new ToolStripStatusLabel();
            this.toolStripStatusLabel12 = new ToolStripStatusLabel();
            this.toolStripStatusLabel13 = new ToolStripStatusLabel();
            this.lbPixelValue = new ToolStripStatusLabel();
            this.menuStrip1 = new MenuStrip();
            this.文件FToolStripMenuItem = new ToolStripMenuItem();
            this.打开OToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripSeparator4 = new ToolStripSeparator();
            this.退出XToolStripMenuItem = new ToolStripMenuItem();
            this.工具TToolStripMenuItem = new ToolStripMenuItem();
            this.自定义CToolStripMenuItem = new ToolStripMenuItem();
            this.选项OToolStripMenuItem = new ToolStripMenuItem();
            this.帮助HToolStripMenuItem = new ToolStripMenuItem();
            this.内容CToolStripMenuItem = new ToolStripMenuItem();
            this.索引IToolStripMenuItem = new ToolStripMenuItem();
            this.搜索SToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripSeparator7 = new ToolStripSeparator();
            this.关于AToolStripMenuItem = new ToolStripMenuItem();
            this.toolStrip1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // canvasPanel1
            // 
            this.canvasPanel1.ChangeScaleOnMouseWheel = true;
            this.canvasPanel1.Dock = DockStyle.Fill;
            this.canvasPanel1.InvalidateOnMouseMoving = true;
            this.canvasPanel1.Location = new Point(0, 69);
            this.canvasPanel1.Margin = new Padding(4);
            this.canvasPanel1.Name = "canvasPanel1";
            this.canvasPanel1.ScaleLevel = defaultScaleLevel1;
            this.canvasPanel1.Size = new Size(1224, 657);
            this.canvasPanel1.TabIndex = 0;
            // 
            // toolStrip1
            // 
            this.toolStrip1.AutoSize = false;
            this.toolStrip1.ImageScalingSize = new Size(24, 24);
            this.toolStrip1.Items.AddRange(new ToolStripItem[] {
            this.保存SToolStripButton,
            this.toolStripSeparator,
            this.toolStripButton1,
            this.toolStripButton2,
            this.toolStripSeparator1,
            this.toolStripButton3,
            this.toolStripSeparator2,
            this.toolStripButton4});
            this.toolStrip1.Location = new Point(0, 24);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Padding = new Padding(0, 0, 3, 0);
            this.toolStrip1.Size = new Size(1224, 45);
            this.toolStrip1.TabIndex = 2;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // 保存SToolStripButton
            // 
            this.保存SToolStripButton.Image = (Image)resources.GetObject("保存SToolStripButton.Image");
            this.保存SToolStripButton.ImageTransparentColor = Color.Magenta;
            this.保存SToolStripButton.Name = "保存SToolStripButton";
            this.保存SToolStripButton.Size = new Size(99, 42);
            this.保存SToolStripButton.Text = "保存图像(&S)";
            // 
            // toolStripSeparator
            // 
            this.toolStripSeparator.Name = "toolStripSeparator";
            this.toolStripSeparator.Size = new Size(6, 45);
            // 
            // toolStripButton1
            // 
            this.toolStripButton1.Image = (Image)resources.GetObject("toolStripButton1.Image");
            this.toolStripButton1.ImageTransparentColor = Color.Magenta;
            this.toolStripButton1.Name = "toolStripButton1";
            this.toolStripButton1.Size = new Size(96, 42);
            this.toolStripButton1.Text = "缩放到窗口";
            this.toolStripButton1.Click += ToolStripButton1_Click;
            // 
            // toolStripButton2
            // 
            this.toolStripButton2.Image = (Image)resources.GetObject("toolStripButton2.Image");
            this.toolStripButton2.ImageTransparentColor = Color.Magenta;
            this.toolStripButton2.Name = "toolStripButton2";
            this.toolStripButton2.Size = new Size(108, 42);
            this.toolStripButton2.Text = "实际大小显示";
            this.toolStripButton2.Click += ToolStripButton2_Click;
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new Size(6, 45);
            // 
            // toolStripButton3
            // 
            this.toolStripButton3.Image = (Image)resources.GetObject("toolStripButton3.Image");
            this.toolStripButton3.ImageTransparentColor = Color.Magenta;
            this.toolStripButton3.Name = "toolStripButton3";
            this.toolStripButton3.Size = new Size(108, 42);
            this.toolStripButton3.Text = "复制到剪贴板";
            this.toolStripButton3.Click += toolStripButton3_Click;
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new Size(6, 45);
            // 
            // toolStripButton4
            // 
            this.toolStripButton4.Image = (Image)resources.GetObject("toolStripButton4.Image");
            this.toolStripButton4.ImageTransparentColor = Color.Magenta;
            this.toolStripButton4.Name = "toolStripButton4";
            this.toolStripButton4.Size = new Size(84, 42);
            this.toolStripButton4.Text = "亮度调节";
            this.toolStripButton4.Click += toolStripButton4_Click;
            // 
            // statusStrip1
            // 
            this.statusStrip1.ImageScalingSize = new Size(24, 24);
            this.statusStrip1.Items.AddRange(new ToolStripItem[] {
            this.toolStripStatusLabel1,
            this.labelFull,
            this.labelView,
            this.toolStripStatusLabel7,
            this.lableScale,
            this.toolStripStatusLabel3,
            this.labalPixelFormat,
            this.toolStripStatusLabel9,
            this.lableDataLength,
            this.toolStripStatusLabel11,
            this.toolStripStatusLabel12,
            this.toolStripStatusLabel13,
            this.lbPixelValue});
            this.statusStrip1.Location = new Point(0, 726);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Padding = new Padding(1, 0, 17, 0);
            this.statusStrip1.Size = new Size(1224, 26);
            this.statusStrip1.TabIndex = 3;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new Size(68, 21);
            this.toolStripStatusLabel1.Text = "图像分辨率";
            // 
            // labelFull
            // 
            this.labelFull.Name = "labelFull";
            this.labelFull.Size = new Size(13, 21);
            this.labelFull.Text = "-";
            // 
            // labelView
            // 
            this.labelView.Name = "labelView";
            this.labelView.Size = new Size(13, 21);
            this.labelView.Text = "-";
            // 
            // toolStripStatusLabel7
            // 
            this.toolStripStatusLabel7.BorderSides = ToolStripStatusLabelBorderSides.Left;
            this.toolStripStatusLabel7.Name = "toolStripStatusLabel7";
            this.toolStripStatusLabel7.Size = new Size(60, 21);
            this.toolStripStatusLabel7.Text = "显示比例";
            // 
            // lableScale
            // 
            this.lableScale.Name = "lableScale";
            this.lableScale.Size = new Size(13, 21);
            this.lableScale.Text = "-";
            // 
            // toolStripStatusLabel3
            // 
            this.toolStripStatusLabel3.BorderSides = ToolStripStatusLabelBorderSides.Left;
            this.toolStripStatusLabel3.Name = "toolStripStatusLabel3";
            this.toolStripStatusLabel3.Size = new Size(60, 21);
            this.toolStripStatusLabel3.Text = "像素格式";
            // 
            // labalPixelFormat
            // 
            this.labalPixelFormat.Name = "labalPixelFormat";
            this.labalPixelFormat.Size = new Size(13, 21);
            this.labalPixelFormat.Text = "-";
            // 
            // toolStripStatusLabel9
            // 
            this.toolStripStatusLabel9.BorderSides = ToolStripStatusLabelBorderSides.Left;
            this.toolStripStatusLabel9.Name = "toolStripStatusLabel9";
            this.toolStripStatusLabel9.Size = new Size(60, 21);
            this.toolStripStatusLabel9.Text = "字节大小";
            // 
            // lableDataLength
            // 
            this.lableDataLength.Name = "lableDataLength";
            this.lableDataLength.Size = new Size(13, 21);
            this.lableDataLength.Text = "-";
            // 
            // toolStripStatusLabel11
            // 
            this.toolStripStatusLabel11.BorderSides = ToolStripStatusLabelBorderSides.Left;
            this.toolStripStatusLabel11.Name = "toolStripStatusLabel11";
            this.toolStripStatusLabel11.Size = new Size(60, 21);
            this.toolStripStatusLabel11.Text = "指针位置";
            // 
            // toolStripStatusLabel12
            // 
            this.toolStripStatusLabel12.Name = "toolStripStatusLabel12";
            this.toolStripStatusLabel12.Size = new Size(13, 21);
            this.toolStripStatusLabel12.Text = "-";
            // 
            // toolStripStatusLabel13
            // 
            this.toolStripStatusLabel13.BorderSides = ToolStripStatusLabelBorderSides.Left;
            this.toolStripStatusLabel13.Name = "toolStripStatusLabel13";
            this.toolStripStatusLabel13.Size = new Size(60, 21);
            this.toolStripStatusLabel13.Text = "像素数据";
            // 
            // lbPixelValue
            // 
            this.lbPixelValue.Name = "lbPixelValue";
            this.lbPixelValue.Size = new Size(13, 21);
            this.lbPixelValue.Text = "-";
            // 
            // menuStrip1
            // 
            this.menuStrip1.ImageScalingSize = new Size(24, 24);
            this.menuStrip1.Items.AddRange(new ToolStripItem[] {
            this.文件FToolStripMenuItem,
            this.工具TToolStripMenuItem,
            this.帮助HToolStripMenuItem});
            this.menuStrip1.Location = new Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Padding = new Padding(4, 1, 0, 1);
            this.menuStrip1.Size = new Size(1224, 24);
            this.menuStrip1.TabIndex = 4;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // 文件FToolStripMenuItem
            // 
            this.文件FToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.打开OToolStripMenuItem,
            this.toolStripSeparator4,
            this.退出XToolStripMenuItem});
            this.文件FToolStripMenuItem.Name = "文件FToolStripMenuItem";
            this.文件FToolStripMenuItem.Size = new Size(58, 22);
            this.文件FToolStripMenuItem.Text = "文件(&F)";
            // 
            // 打开OToolStripMenuItem
            // 
            this.打开OToolStripMenuItem.Image = (Image)resources.GetObject("打开OToolStripMenuItem.Image");
            this.打开OToolStripMenuItem.ImageTransparentColor = Color.Magenta;
            this.打开OToolStripMenuItem.Name = "打开OToolStripMenuItem";
            this.打开OToolStripMenuItem.ShortcutKeys = Keys.Control | Keys.O;
            this.打开OToolStripMenuItem.Size = new Size(165, 22);
            this.打开OToolStripMenuItem.Text = "打开(&O)";
            this.打开OToolStripMenuItem.Click += 打开OToolStripMenuItem_Click;
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new Size(162, 6);
            // 
            // 退出XToolStripMenuItem
            // 
            this.退出XToolStripMenuItem.Name = "退出XToolStripMenuItem";
            this.退出XToolStripMenuItem.Size = new Size(165, 22);
            this.退出XToolStripMenuItem.Text = "退出(&X)";
            this.退出XToolStripMenuItem.Click += 退出XToolStripMenuItem_Click;
            // 
            // 工具TToolStripMenuItem
            // 
            this.工具TToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.自定义CToolStripMenuItem,
            this.选项OToolStripMenuItem});
            this.工具TToolStripMenuItem.Name = "工具TToolStripMenuItem";
            this.工具TToolStripMenuItem.Size = new Size(59, 22);
            this.工具TToolStripMenuItem.Text = "工具(&T)";
            // 
            // 自定义CToolStripMenuItem
            // 
            this.自定义CToolStripMenuItem.Name = "自定义CToolStripMenuItem";
            this.自定义CToolStripMenuItem.Size = new Size(128, 22);
            this.自定义CToolStripMenuItem.Text = "自定义(&C)";
            // 
            // 选项OToolStripMenuItem
            // 
            this.选项OToolStripMenuItem.Name = "选项OToolStripMenuItem";
            this.选项OToolStripMenuItem.Size = new Size(128, 22);
            this.选项OToolStripMenuItem.Text = "选项(&O)";
            // 
            // 帮助HToolStripMenuItem
            // 
            this.帮助HToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.内容CToolStripMenuItem,
            this.索引IToolStripMenuItem,
            this.搜索SToolStripMenuItem,
            this.toolStripSeparator7,
            this.关于AToolStripMenuItem});
            this.帮助HToolStripMenuItem.Name = "帮助HToolStripMenuItem";
            this.帮助HToolStripMenuItem.Size = new Size(61, 22);
            this.帮助HToolStripMenuItem.Text = "帮助(&H)";
            // 
            // 内容CToolStripMenuItem
            // 
            this.内容CToolStripMenuItem.Name = "内容CToolStripMenuItem";
            this.内容CToolStripMenuItem.Size = new Size(125, 22);
            this.内容CToolStripMenuItem.Text = "内容(&C)";
            // 
            // 索引IToolStripMenuItem
            // 
            this.索引IToolStripMenuItem.Name = "索引IToolStripMenuItem";
            this.索引IToolStripMenuItem.Size = new Size(125, 22);
            this.索引IToolStripMenuItem.Text = "索引(&I)";
            // 
            // 搜索SToolStripMenuItem
            // 
            this.搜索SToolStripMenuItem.Name = "搜索SToolStripMenuItem";
            this.搜索SToolStripMenuItem.Size = new Size(125, 22);
            this.搜索SToolStripMenuItem.Text = "搜索(&S)";
            // 
            // toolStripSeparator7
            // 
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            this.toolStripSeparator7.Size = new Size(122, 6);
            // 
            // 关于AToolStripMenuItem
            // 
            this.关于AToolStripMenuItem.Name = "关于AToolStripMenuItem";
            this.关于AToolStripMenuItem.Size = new Size(125, 22);
            this.关于AToolStripMenuItem.Text = "关于(&A)...";
            // 
            // BitmapDataViewer
            // 
            AutoScaleDimensions = new SizeF(7F, 17F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(1224, 752);
            Controls.Add(this.canvasPanel1);
            Controls.Add(this.toolStrip1);
            Controls.Add(this.statusStrip1);
            Controls.Add(this.menuStrip1);
            MainMenuStrip = this.menuStrip1;
            Margin = new Padding(4);
            Name = "BitmapDataViewer";
            StartPosition = FormStartPosition.CenterParent;
            Text = "图像查看";
            WindowState = FormWindowState.Maximized;
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        private CanvasPanel canvasPanel1;
        private ToolStrip toolStrip1;
        private StatusStrip statusStrip1;
        private ToolStripButton 保存SToolStripButton;
        private ToolStripSeparator toolStripSeparator;
        private ToolStripStatusLabel toolStripStatusLabel1;
        private ToolStripStatusLabel labelFull;
        private ToolStripStatusLabel toolStripStatusLabel3;
        private ToolStripStatusLabel labalPixelFormat;
        private ToolStripStatusLabel labelView;
        private ToolStripStatusLabel toolStripStatusLabel7;
        private ToolStripStatusLabel lableScale;
        private ToolStripStatusLabel toolStripStatusLabel9;
        private ToolStripStatusLabel lableDataLength;
        private ToolStripButton toolStripButton1;
        private ToolStripButton toolStripButton2;
        private ToolStripStatusLabel toolStripStatusLabel11;
        private ToolStripStatusLabel toolStripStatusLabel12;
        private ToolStripStatusLabel toolStripStatusLabel13;
        private ToolStripStatusLabel lbPixelValue;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton toolStripButton3;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem 文件FToolStripMenuItem;
        private ToolStripMenuItem 打开OToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripMenuItem 退出XToolStripMenuItem;
        private ToolStripMenuItem 工具TToolStripMenuItem;
        private ToolStripMenuItem 自定义CToolStripMenuItem;
        private ToolStripMenuItem 选项OToolStripMenuItem;
        private ToolStripMenuItem 帮助HToolStripMenuItem;
        private ToolStripMenuItem 内容CToolStripMenuItem;
        private ToolStripMenuItem 索引IToolStripMenuItem;
        private ToolStripMenuItem 搜索SToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator7;
        private ToolStripMenuItem 关于AToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripButton toolStripButton4;
    }
}
