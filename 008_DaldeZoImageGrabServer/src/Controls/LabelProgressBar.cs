using System;
using System.Drawing;
using System.Windows.Forms;

namespace DaldeZo.ImageGrabServer.Controls
{
    /// <summary>
    /// 带文字的进度条：按 Value 在 MinValue..MaxValue 中的比例填充，文字画在上面
    /// </summary>
    class LabelProgressBar : Control
    {
        private int _value;

        public LabelProgressBar()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
        }

        public int MinValue { get; set; }

        public int MaxValue { get; set; } = 100;

        public int Value
        {
            get => _value;
            set
            {
                _value = value;
                Invalidate();
            }
        }

        public ContentAlignment TextAlign { get; set; } = ContentAlignment.MiddleCenter;

        protected override void OnPaint(PaintEventArgs e)
        {
            var g = e.Graphics;
            g.Clear(BackColor);
            int range = MaxValue - MinValue;
            float ratio = range > 0 ? Math.Max(0, Math.Min(1, (Value - MinValue) / (float)range)) : 0;
            using (var brush = new SolidBrush(Color.FromArgb(6, 176, 37)))
                g.FillRectangle(brush, 0, 0, (int)(ClientSize.Width * ratio), ClientSize.Height);
            ControlPaint.DrawBorder(g, ClientRectangle, SystemColors.ControlDark, ButtonBorderStyle.Solid);
            var flags = TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter |
                        (TextAlign == ContentAlignment.MiddleLeft ? TextFormatFlags.Left
                            : TextAlign == ContentAlignment.MiddleRight ? TextFormatFlags.Right : TextFormatFlags.HorizontalCenter);
            TextRenderer.DrawText(g, Text, Font, ClientRectangle, ForeColor, flags);
        }
    }
}
