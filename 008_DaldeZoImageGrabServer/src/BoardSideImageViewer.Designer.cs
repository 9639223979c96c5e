using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using SysaLix.EasyCanvas.WindowsForms;

namespace DaldeZo.ImageGrabServer
{
    partial class BoardSideImageViewer
    {
        private CanvasPanel       canvasPanel1;
        private ToolStrip         toolStrip1;
        private StatusStrip       statusStrip1;
        private ToolStripButton   保存SToolStripButton;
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
        private ToolStripButton   toolStripButton1;
        private ToolStripButton   toolStripButton2;
        private ToolStripStatusLabel toolStripStatusLabel11;
        private ToolStripStatusLabel toolStripStatusLabel12;
        private ToolStripStatusLabel toolStripStatusLabel13;
        private ToolStripStatusLabel lbPixelValue;

        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///  Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(BoardSideImageViewer));
            this.canvasPanel1            = new CanvasPanel();
            this.toolStrip1              = new ToolStrip();
            this.保存SToolStripButton    = new ToolStripButton();
            this.toolStripSeparator      = new ToolStripSeparator();
            this.toolStripButton1        = new ToolStripButton();
            this.toolStripButton2        = new ToolStripButton();
            this.toolStripSeparator1     = new ToolStripSeparator();
            this.toolStripButton3        = new ToolStripButton();
            this.toolStripSeparator2     = new ToolStripSeparator();
            this.statusStrip1            = new StatusStrip();
            this.toolStripStatusLabel1   = new ToolStripStatusLabel();
            this.labelFull               = new ToolStripStatusLabel();
            this.labelView               = new ToolStripStatusLabel();
            this.toolStripStatusLabel7   = new ToolStripStatusLabel();
            this.lableScale              = new ToolStripStatusLabel();
            this.toolStripStatusLabel3   = new ToolStripStatusLabel();
            this.labalPixelFormat        = new ToolStripStatusLabel();
            this.toolStripStatusLabel9   = new ToolStripStatusLabel();
            this.lableDataLength         = new ToolStripStatusLabel();
            this.toolStripStatusLabel11  = new ToolStripStatusLabel();
            this.toolStripStatusLabel12  = new ToolStripStatusLabel();
            this.toolStripStatusLabel13  = new ToolStripStatusLabel();
            this.lbPixelValue            = new ToolStripStatusLabel();
            this.toolStripButton4        = new ToolStripButton();

            this.toolStrip1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();

            // canvasPanel1
            this.canvasPanel1.ChangeScaleOnMouseWheel = true;
            this.canvasPanel1.Dock                    = DockStyle.Fill;
            this.canvasPanel1.InvalidateOnMouseMoving = true;
            this.canvasPanel1.Location                = new Point(0, 32);
            this.canvasPanel1.Name                    = @"canvasPanel1";
            this.canvasPanel1.ScaleLevel              = new DefaultScaleLevel();
            this.canvasPanel1.Size                    = new Size(1049, 473);
            this.canvasPanel1.TabIndex                = 0;

            // toolStrip1
            this.toolStrip1.AutoSize           = false;
            this.toolStrip1.ImageScalingSize   = new Size(24, 24);
            this.toolStrip1.Items.AddRange(new ToolStripItem[]
            {
                this.保存SToolStripButton,
                this.toolStripSeparator,
                this.toolStripButton1,
                this.toolStripButton2,
                this.toolStripSeparator1,
                this.toolStripButton3,
                this.toolStripSeparator2,
                this.toolStripButton4
            });
            this.toolStrip1.Location           = new Point(0, 0);
            this.toolStrip1.Name               = @"toolStrip1";
            this.toolStrip1.Padding            = new Padding(0, 0, 3, 0);
            this.toolStrip1.Size               = new Size(1049, 32);
            this.toolStrip1.TabIndex           = 2;
            this.toolStrip1.Text               = @"toolStrip1";

            // 保存SToolStripButton
            this.保存SToolStripButton.Image            = ((System.Drawing.Image)(resources.GetObject("保存SToolStripButton.Image")));
            this.保存SToolStripButton.ImageTransparentColor = Color.Magenta;
            this.保存SToolStripButton.Name                    = @"保存SToolStripButton";
            this.保存SToolStripButton.Size                    = new Size(99, 29);
            this.保存SToolStripButton.Text                    = @"保存图像(&S)";

            // toolStripSeparator
            this.toolStripSeparator.Name = @"toolStripSeparator";
            this.toolStripSeparator.Size = new Size(6, 32);

            // toolStripButton1
            this.toolStripButton1.Image            = ((System.Drawing.Image)(resources.GetObject("toolStripButton1.Image")));
            this.toolStripButton1.ImageTransparentColor = Color.Magenta;
            this.toolStripButton1.Name                    = @"toolStripButton1";
            this.toolStripButton1.Size                    = new Size(96, 29);
            this.toolStripButton1.Text                    = @"缩放到窗口";
            this.toolStripButton1.Click                  += ToolStripButton1_Click;

            // toolStripButton2
            this.toolStripButton2.Image            = ((System.Drawing.Image)(resources.GetObject("toolStripButton2.Image")));
            this.toolStripButton2.ImageTransparentColor = Color.Magenta;
            this.toolStripButton2.Name                    = @"toolStripButton2";
            this.toolStripButton2.Size                    = new Size(108, 29);
            this.toolStripButton2.Text                    = @"实际大小显示";
            this.toolStripButton2.Click                  += ToolStripButton2_Click;

            // toolStripSeparator1
            this.toolStripSeparator1.Name = @"toolStripSeparator1";
            this.toolStripSeparator1.Size = new Size(6, 32);

            // toolStripButton3
            this.toolStripButton3.Image            = ((System.Drawing.Image)(resources.GetObject("toolStripButton3.Image")));
            this.toolStripButton3.ImageTransparentColor = Color.Magenta;
            this.toolStripButton3.Name                    = @"toolStripButton3";
            this.toolStripButton3.Size                    = new Size(108, 29);
            this.toolStripButton3.Text                    = @"复制到剪贴板";
            this.toolStripButton3.Click                  += toolStripButton3_Click;

            // toolStripSeparator2
            this.toolStripSeparator2.Name = @"toolStripSeparator2";
            this.toolStripSeparator2.Size = new Size(6, 32);

            // statusStrip1
            this.statusStrip1.ImageScalingSize = new Size(24, 24);
            this.statusStrip1.Items.AddRange(new ToolStripItem[]
            {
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
                this.lbPixelValue
            });
            this.statusStrip1.Location = new Point(0, 505);
            this.statusStrip1.Name = @"statusStrip1";
            this.statusStrip1.Padding = new Padding(1, 0, 15, 0);
            this.statusStrip1.Size     = new Size(1049, 26);
            this.statusStrip1.TabIndex = 3;
            this.statusStrip1.Text     = @"statusStrip1";

            // toolStripStatusLabel1
            this.toolStripStatusLabel1.Name = @"toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new Size(68, 21);
            this.toolStripStatusLabel1.Text = @"图像分辨率";

            // labelFull
            this.labelFull.Name = @"labelFull";
            this.labelFull.Size = new Size(13, 21);
            this.labelFull.Text = @"-";

            // labelView
            this.labelView.Name = @"labelView";
            this.labelView.Size = new Size(13, 21);
            this.labelView.Text = @"-";

            // toolStripStatusLabel7
            this.toolStripStatusLabel7.BorderSides = ToolStripStatusLabelBorderSides.Left;
            this.toolStripStatusLabel7.Name        = @"toolStripStatusLabel7";
            this.toolStripStatusLabel7.Size        = new Size(60, 21);
            this.toolStripStatusLabel7.Text        = @"显示比例";

            // lableScale
            this.lableScale.Name = @"lableScale";
            this.lableScale.Size = new Size(13, 21);
            this.lableScale.Text = @"-";

            // toolStripStatusLabel3
            this.toolStripStatusLabel3.BorderSides = ToolStripStatusLabelBorderSides.Left;
            this.toolStripStatusLabel3.Name        = @"toolStripStatusLabel3";
            this.toolStripStatusLabel3.Size        = new Size(60, 21);
            this.toolStripStatusLabel3.Text        = @"像素格式";

            // labalPixelFormat
            this.labalPixelFormat.Name = @"labalPixelFormat";
            this.labalPixelFormat.Size = new Size(13, 21);
            this.labalPixelFormat.Text = @"-";

            // toolStripStatusLabel9
            this.toolStripStatusLabel9.BorderSides = ToolStripStatusLabelBorderSides.Left;
            this.toolStripStatusLabel9.Name        = @"toolStripStatusLabel9";
            this.toolStripStatusLabel9.Size        = new Size(60, 21);
            this.toolStripStatusLabel9.Text        = @"字节大小";

            // lableDataLength
            this.lableDataLength.Name = @"lableDataLength";
            this.lableDataLength.Size = new Size(13, 21);
            this.lableDataLength.Text = @"-";

            // toolStripStatusLabel11
            this.toolStripStatusLabel11.BorderSides = ToolStripStatusLabelBorderSides.Left;
            this.toolStripStatusLabel11.Name        = @"toolStripStatusLabel11";
            this.toolStripStatusLabel11.Size        = new Size(60, 21);
            this.toolStripStatusLabel11.Text        = @"指针位置";

            // toolStripStatusLabel12
            this.toolStripStatusLabel12.Name = @"toolStripStatusLabel12";
            this.toolStripStatusLabel12.Size = new Size(13, 21);
            this.toolStripStatusLabel12.Text = @"-";

            // toolStripStatusLabel13
            this.toolStripStatusLabel13.BorderSides = ToolStripStatusLabelBorderSides.Left;
            this.toolStripStatusLabel13.Name        = @"toolStripStatusLabel13";
            this.toolStripStatusLabel13.Size        = new Size(60, 21);
            this.toolStripStatusLabel13.Text        = @"像素数据";

            // lbPixelValue
            this.lbPixelValue.Name = @"lbPixelValue";
            this.lbPixelValue.Size = new Size(13, 21);
            this.lbPixelValue.Text = @"-";

            // toolStripButton4
            this.toolStripButton4.Image            = ((System.Drawing.Image)(resources.GetObject("toolStripButton4.Image")));
            this.toolStripButton4.ImageTransparentColor = Color.Magenta;
            this.toolStripButton4.Name                    = @"toolStripButton4";
            this.toolStripButton4.Size                    = new Size(108, 29);
            this.toolStripButton4.Text                    = @"打开文件位置";
            this.toolStripButton4.Click                  += toolStripButton4_Click;

            // Form
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode       = AutoScaleMode.Font;
            this.ClientSize          = new Size(1049, 531);
            this.Controls.Add(this.canvasPanel1);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.statusStrip1);
            this.Name                = @"BoardSideImageViewer";
            this.StartPosition       = FormStartPosition.CenterParent;
            this.Text                = @"图像查看";
            this.WindowState         = FormWindowState.Maximized;

            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton    toolStripButton3;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripButton    toolStripButton4;
    }
}
