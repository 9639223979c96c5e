using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using DaldeZo.Common.Dto;
using FlawViewItem = DaldeZo.Reviewer.Core.FlawViewItem;
using DaldeZo.Reviewer.Core;
using SysaLix.Imaging.GDI;

namespace DaldeZo.Reviewer.Controls
{
    /// <summary>
    /// One cell of the flaw page: the sample image around the flaw, its number, type and value,
    /// and the operator's verdict. A left click marks the flaw true (真点, NG), a right click false
    /// (假点, OK).
    /// </summary>
    internal class UC_FlawView : UserControl
    {
        /// <summary>
        /// Side length of the sample tile cut around the flaw, in block pixels.
        /// </summary>
        private const int TileSize = 128;

        private FlawViewItem _item;
        private BoardSideViewModel _viewModel;
        private Bitmap _tile;
        /// <summary>
        /// The flaw's position in the tile.
        /// </summary>
        private PointF _flawInTile;

        public UC_FlawView()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
        }

        /// <summary>
        /// Position of the cell in its page (row-major).
        /// </summary>
        public int Index { get; set; }

        public FlawViewItem Item => _item;

        public void DisplayItem(FlawViewItem item, BoardSideViewModel viewModel)
        {
            _item = item;
            _viewModel = viewModel;
            _tile?.Dispose();
            _tile = null;
            if (item != null && item.BoardSideContext.GetBlockImage(item.BlockKey, out var block).Success)
            {
                using (block)
                {
                    var pos = item.Item.SamplePos;
                    var rect = Rectangle.Intersect(
                        new Rectangle((int)pos.X - TileSize / 2, (int)pos.Y - TileSize / 2, TileSize, TileSize),
                        new Rectangle(0, 0, block.Width, block.Height));
                    if (rect.Width > 0 && rect.Height > 0)
                    {
                        _tile = block.ToBitmap(rect);
                        _flawInTile = new PointF(pos.X - rect.X, pos.Y - rect.Y);
                    }
                }
            }
            Invalidate();
        }

        /// <summary>
        /// The page's Refresh after 全部真点, 全部假点, 反转结果 or a mode switch invalidates only its
        /// direct children under Mono, which is the table this cell sits in.
        /// </summary>
        protected override void OnParentChanged(System.EventArgs e)
        {
            base.OnParentChanged(e);
            if (Parent != null)
                Parent.Invalidated += (sender, args) => Invalidate();
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            if (_item == null) return;
            if (e.Button == MouseButtons.Left)
                _item.ResultType = ResultType.NG;
            else if (e.Button == MouseButtons.Right)
                _item.ResultType = ResultType.OK;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (_item == null) return;
            var g = e.Graphics;
            // 两行文字，下方留出边框的宽度
            var textHeight = Font.Height * 2 + 10;
            var area = new Rectangle(2, 2, Width - 4, Height - textHeight - 4);
            if (_tile != null && area.Width > 0 && area.Height > 0)
            {
                var scale = System.Math.Min((float)area.Width / _tile.Width, (float)area.Height / _tile.Height);
                var size = new SizeF(_tile.Width * scale, _tile.Height * scale);
                var dst = new RectangleF(area.X + (area.Width - size.Width) / 2, area.Y + (area.Height - size.Height) / 2, size.Width, size.Height);
                g.InterpolationMode = InterpolationMode.NearestNeighbor;
                g.DrawImage(_tile, dst);
                using (var pen = new Pen(Color.Yellow))
                    g.DrawEllipse(pen, dst.X + _flawInTile.X * scale - 10, dst.Y + _flawInTile.Y * scale - 10, 20, 20);
            }

            var result = _item.ResultType;
            var shown = result == ResultType.None || result == ResultType.Ignore ? _viewModel?.DefaultResult ?? ResultType.None : result;
            var color = shown == ResultType.NG ? Color.Red : shown == ResultType.OK ? Color.LimeGreen : Color.Gray;
            var verdict = result == ResultType.NG ? "真点" : result == ResultType.OK ? "假点" : "未确认";
            var flaw = _item.Item;
            var text = $"#{flaw.Index + 1} {FlawTypeHelper.GetDesc(flaw.FlawType)} {flaw.FlawValue:0.##}\n{verdict}";
            using (var brush = new SolidBrush(ForeColor))
                g.DrawString(text, Font, brush, new RectangleF(2, ClientSize.Height - textHeight, Width - 4, textHeight));
            using (var pen = new Pen(color, 3) { DashStyle = result == shown ? DashStyle.Solid : DashStyle.Dash })
                g.DrawRectangle(pen, 1, 1, Width - 3, Height - 3);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _tile?.Dispose();
            base.Dispose(disposing);
        }
    }
}
