/*
 * Shows the fill state of one frame buffer as a labelled progress bar. The constructor that takes
 * an IFrameBufferMonitor stores it. Each UpdateValue call copies the monitor's Height and Lines
 * into the bar, writes the frame index and line counts as text, and colours the text by transfer
 * state.
 */
using DaldeZo.ImageGrabServer.Services;

using System;
using System.Drawing;
using System.Windows.Forms;

namespace DaldeZo.ImageGrabServer.Controls
{
    class UC_FrameBufferViewer : UserControl
    {
        private readonly IFrameBufferMonitor _bufferMonitor;
        private LabelProgressBar labelProgressBar1;
        private System.ComponentModel.IContainer components = null;

        public UC_FrameBufferViewer()
        {
            InitializeComponent();
        }

        public UC_FrameBufferViewer(IFrameBufferMonitor bufferMonitor) : this()
        {
            _bufferMonitor = bufferMonitor;
            labelProgressBar1.Text = String.Empty;
        }

        public void UpdateValue()
        {
            labelProgressBar1.MaxValue = _bufferMonitor.Height;
            labelProgressBar1.Value = _bufferMonitor.Lines;
            labelProgressBar1.Text = String.Format("{0} [{1}/{2}]",
                _bufferMonitor.FrameIndex > -1L ? $"{_bufferMonitor.FrameIndex}" : "",
                _bufferMonitor.Lines, _bufferMonitor.Height);
            // The text is black once the transfer has ended and orange while it is still running.
            labelProgressBar1.ForeColor = _bufferMonitor.IsTransferEnd ? Color.Black : Color.Orange;

            // Refresh repaints the bar at once instead of only invalidating it.
            labelProgressBar1.Refresh();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.labelProgressBar1 = new LabelProgressBar();
            this.SuspendLayout();
            // 
            // labelProgressBar1
            // 
            this.labelProgressBar1.Dock = DockStyle.Fill;
            this.labelProgressBar1.Location = new Point(0, 0);
            this.labelProgressBar1.Margin = new Padding(0, 0, 3, 0);
            this.labelProgressBar1.MaxValue = 100;
            this.labelProgressBar1.MinValue = 0;
            this.labelProgressBar1.Name = "labelProgressBar1";
            this.labelProgressBar1.Size = new Size(212, 17);
            this.labelProgressBar1.TabIndex = 0;
            this.labelProgressBar1.Text = "labelProgressBar1";
            this.labelProgressBar1.TextAlign = ContentAlignment.MiddleCenter;
            this.labelProgressBar1.Value = 0;
            // 
            // UC_FrameBufferViewer
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.labelProgressBar1);
            this.Name = "UC_FrameBufferViewer";
            this.Size = new Size(212, 17);
            this.ResumeLayout(false);
        }
    }
}
