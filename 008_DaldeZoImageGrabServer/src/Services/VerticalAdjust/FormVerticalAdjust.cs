/*
 * Shows each camera's latest frame side by side during a vertical-adjust grab. Start starts the
 * service's grab and builds one picture box per camera. A 500 ms timer then fetches frames into
 * the boxes, and Stop or closing the form ends both the timer and the grab.
 */
using SysaLix.Briterio.Utility;
using SysaLix.Imaging;
using SysaLix.Imaging.GDI;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DaldeZo.ImageGrabServer.Services.VerticalAdjust
{
    /// <summary>
    /// 垂直校准：各相机最新一帧并排显示
    /// </summary>
    internal sealed class FormVerticalAdjust : Form
    {
        private readonly VerticalAdjustService _service;
        private readonly TableLayoutPanel _panel = new TableLayoutPanel { Dock = DockStyle.Fill, RowCount = 1 };
        private readonly Label _status = new Label { Dock = DockStyle.Bottom, Height = 20 };
        private readonly System.Windows.Forms.Timer _timer = new System.Windows.Forms.Timer { Interval = 500 };
        private PictureBox[] _views = Array.Empty<PictureBox>();
        /// <summary>
        /// Buffer array passed by ref to the service's Fetch, so it can be reused between ticks;
        /// the form disposes its images on close.
        /// </summary>
        private IBitmapData[] _images;

        public FormVerticalAdjust(VerticalAdjustService service)
        {
            _service = service;
            Text = "垂直校准";
            Size = new Size(1000, 600);
            var tools = new ToolStrip();
            tools.Items.Add("开始", null, (_, _) => Start());
            tools.Items.Add("停止", null, (_, _) => Stop());
            Controls.Add(_panel);
            Controls.Add(_status);
            Controls.Add(tools);
            _timer.Tick += (_, _) => Fetch();
        }

        private void Start()
        {
            var result = _service.StartGrab();
            _status.Text = result.Success ? "采集中" : result.Message;
            if (!result.Success) return;
            int count = _service.Cameras.Count;
            // The grid is rebuilt from the current camera count on each successful Start.
            _panel.Controls.Clear();
            _panel.ColumnStyles.Clear();
            _panel.ColumnCount = count;
            _views = new PictureBox[count];
            for (int i = 0; i < count; i++)
            {
                // Columns share the width equally: 4 cameras give 25% each.
                _panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f / count));
                _views[i] = new PictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom, BorderStyle = BorderStyle.FixedSingle };
                _panel.Controls.Add(_views[i], i, 0);
            }
            _timer.Start();
        }

        private void Stop()
        {
            _timer.Stop();
            _service.StopGrab();
            _status.Text = "已停止";
        }

        private void Fetch()
        {
            // When Fetch returns false, the views keep their images. Only as many views are filled
            // as there are both views and images.
            if (!_service.Fetch(ref _images)) return;
            for (int i = 0; i < _views.Length && i < _images.Length; i++)
            {
                // The old bitmap is disposed only after the box shows the new one, so the box
                // never holds a disposed image.
                var old = _views[i].Image;
                _views[i].Image = _images[i].ToBitmap();
                old?.Dispose();
            }
            _status.Text = $"{DateTime.Now:HH:mm:ss.fff}";
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Stop();
            _images?.DisposeAll();
            base.OnFormClosed(e);
        }
    }
}
