/*
 * Shows one page of flaw items in a 2-by-5 grid of UC_FlawView cells and reports which item the
 * mouse rests over. Bind attaches a FlawPageList and a view model, and every PageIndexChanged from
 * that list redraws the grid through UpdatePage. OnLoad numbers the cells row by row from 0 to 9
 * and hooks their hover events. Those events map a cell's number onto the current PageItems array
 * and publish the result through HoverItem, HoverItemIndex and ItemHoverChanged, so cell order and
 * item order must stay the same.
 */
namespace DaldeZo.Reviewer.Controls
{
    internal class UC_FlawViewPage : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// 鼠标在上面的Item序号
        /// </summary>
        public int HoverItemIndex
        {
            get => _hoverItemIndex;
            private set
            {
                // The setter fires the event only when the index changes; the hover handler raises
                // it when the same cell now shows a different item.
                if (_hoverItemIndex == value) return;
                _hoverItemIndex = value;
                OnItemHoverChanged();
            }
        }
        /// <summary>
        /// 鼠标在上面的Item
        /// </summary>
        public Core.FlawViewItem HoverItem { get; private set; }

        private Core.FlawPageList<Core.FlawViewItem> _dataSource;
        private Core.BoardSideViewModel _viewModel;
        /// <summary>
        /// -1 means no cell is hovered or the hovered cell shows no item.
        /// </summary>
        private int _hoverItemIndex = -1;
        private System.ComponentModel.IContainer components = null;

        public UC_FlawViewPage()
        {
            InitializeComponent();
        }

        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);

            // Cells are visited row by row, left to right, so the first row gets 0 to 4 and the
            // second 5 to 9; UpdatePage walks the grid in the same order.
            for (int i = 0, y = 0; y < this.tableLayoutPanel1.RowCount; y++)
                for (int x = 0; x < this.tableLayoutPanel1.ColumnCount; x++)
                    if (this.tableLayoutPanel1.GetControlFromPosition(x, y) is UC_FlawView ctrl)
                    {
                        ctrl.Index = i++;
                        // Each cell starts blank, with no item and no view model, until UpdatePage
                        // fills it.
                        ctrl.DisplayItem(null, null);
                        ctrl.MouseHover += (sender, args) =>
                        {
                            var items = _dataSource?.PageItems;
                            // Example: with 7 items on the page, hovering cell 8 finds 8 > 6 and
                            // clears the hover state.
                            if (items == null || ctrl.Index > items.Length - 1)
                            {
                                HoverItem = null;
                                HoverItemIndex = -1;
                            }
                            else
                            {
                                // Computed before the setters run: if cell 3 is hovered, the page
                                // changes and cell 3 is hovered again, the index is unchanged and
                                // its setter stays silent, so the event is raised here.
                                var itemChanged = HoverItemIndex == ctrl.Index && !ReferenceEquals(HoverItem, items[ctrl.Index]);
                                // HoverItem is assigned first so handlers of the event raised by
                                // the index setter already read the new item.
                                HoverItem = items[ctrl.Index];
                                HoverItemIndex = ctrl.Index;
                                if (itemChanged) OnItemHoverChanged();
                            }
                        };
                    }
        }

        public void Bind(Core.FlawPageList<Core.FlawViewItem> dataSource, Core.BoardSideViewModel viewModel)
        {
            // Detaching from the previous list keeps its page changes from redrawing this grid
            // after rebinding.
            if (_dataSource != null)
                _dataSource.PageIndexChanged -= DataSourcePageIndexChanged;
            _dataSource = dataSource;
            _viewModel = viewModel;
            _dataSource.PageIndexChanged += DataSourcePageIndexChanged;
            UpdatePage();
        }

        private void DataSourcePageIndexChanged(object sender, System.EventArgs e)
        {
            // BeginInvoke queues the redraw on the control's thread without blocking the thread
            // that changed the page.
            if (this.InvokeRequired)
                this.BeginInvoke(new System.Action(UpdatePage));
            else
                UpdatePage();
        }

        private void UpdatePage()
        {
            var items = _dataSource.PageItems;
            for (int i = 0, y = 0; y < this.tableLayoutPanel1.RowCount; y++)
                for (int x = 0; x < this.tableLayoutPanel1.ColumnCount; x++)
                    if (this.tableLayoutPanel1.GetControlFromPosition(x, y) is UC_FlawView ctrl)
                        if (items == null || i > items.Length - 1)
                        {
                            ctrl.DisplayItem(null, _viewModel);
                        }
                        else
                        {
                            ctrl.DisplayItem(items[i], _viewModel);
                            i++;
                        }
        }

        protected virtual void OnItemHoverChanged()
        {
            ItemHoverChanged?.Invoke(this, System.EventArgs.Empty);
        }
        public event System.EventHandler ItemHoverChanged;

        protected override void Dispose(bool disposing)
        {
            // Child controls are disposed by the base class; only the designer container is
            // handled here.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.uC_FlawView10 = new UC_FlawView();
            this.uC_FlawView9 = new UC_FlawView();
            this.uC_FlawView8 = new UC_FlawView();
            this.uC_FlawView7 = new UC_FlawView();
            this.uC_FlawView6 = new UC_FlawView();
            this.uC_FlawView5 = new UC_FlawView();
            this.uC_FlawView4 = new UC_FlawView();
            this.uC_FlawView3 = new UC_FlawView();
            this.uC_FlawView2 = new UC_FlawView();
            this.uC_FlawView1 = new UC_FlawView();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 5;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.tableLayoutPanel1.Controls.Add(this.uC_FlawView10, 4, 1);
            this.tableLayoutPanel1.Controls.Add(this.uC_FlawView9, 3, 1);
            this.tableLayoutPanel1.Controls.Add(this.uC_FlawView8, 2, 1);
            this.tableLayoutPanel1.Controls.Add(this.uC_FlawView7, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.uC_FlawView6, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.uC_FlawView5, 4, 0);
            this.tableLayoutPanel1.Controls.Add(this.uC_FlawView4, 3, 0);
            this.tableLayoutPanel1.Controls.Add(this.uC_FlawView3, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.uC_FlawView2, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.uC_FlawView1, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(851, 500);
            this.tableLayoutPanel1.TabIndex = 1;
            // 
            // uC_FlawView10
            // 
            this.uC_FlawView10.BackColor = System.Drawing.SystemColors.ControlDark;
            this.uC_FlawView10.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.uC_FlawView10.Dock = System.Windows.Forms.DockStyle.Fill;
            this.uC_FlawView10.Index = 0;
            this.uC_FlawView10.Location = new System.Drawing.Point(683, 253);
            this.uC_FlawView10.Name = "uC_FlawView10";
            this.uC_FlawView10.Size = new System.Drawing.Size(165, 244);
            this.uC_FlawView10.TabIndex = 9;
            // 
            // uC_FlawView9
            // 
            this.uC_FlawView9.BackColor = System.Drawing.SystemColors.ControlDark;
            this.uC_FlawView9.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.uC_FlawView9.Dock = System.Windows.Forms.DockStyle.Fill;
            this.uC_FlawView9.Index = 0;
            this.uC_FlawView9.Location = new System.Drawing.Point(513, 253);
            this.uC_FlawView9.Name = "uC_FlawView9";
            this.uC_FlawView9.Size = new System.Drawing.Size(164, 244);
            this.uC_FlawView9.TabIndex = 8;
            // 
            // uC_FlawView8
            // 
            this.uC_FlawView8.BackColor = System.Drawing.SystemColors.ControlDark;
            this.uC_FlawView8.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.uC_FlawView8.Dock = System.Windows.Forms.DockStyle.Fill;
            this.uC_FlawView8.Index = 0;
            this.uC_FlawView8.Location = new System.Drawing.Point(343, 253);
            this.uC_FlawView8.Name = "uC_FlawView8";
            this.uC_FlawView8.Size = new System.Drawing.Size(164, 244);
            this.uC_FlawView8.TabIndex = 7;
            // 
            // uC_FlawView7
            // 
            this.uC_FlawView7.BackColor = System.Drawing.SystemColors.ControlDark;
            this.uC_FlawView7.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.uC_FlawView7.Dock = System.Windows.Forms.DockStyle.Fill;
            this.uC_FlawView7.Index = 0;
            this.uC_FlawView7.Location = new System.Drawing.Point(173, 253);
            this.uC_FlawView7.Name = "uC_FlawView7";
            this.uC_FlawView7.Size = new System.Drawing.Size(164, 244);
            this.uC_FlawView7.TabIndex = 6;
            // 
            // uC_FlawView6
            // 
            this.uC_FlawView6.BackColor = System.Drawing.SystemColors.ControlDark;
            this.uC_FlawView6.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.uC_FlawView6.Dock = System.Windows.Forms.DockStyle.Fill;
            this.uC_FlawView6.Index = 0;
            this.uC_FlawView6.Location = new System.Drawing.Point(3, 253);
            this.uC_FlawView6.Name = "uC_FlawView6";
            this.uC_FlawView6.Size = new System.Drawing.Size(164, 244);
            this.uC_FlawView6.TabIndex = 5;
            // 
            // uC_FlawView5
            // 
            this.uC_FlawView5.BackColor = System.Drawing.SystemColors.ControlDark;
            this.uC_FlawView5.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.uC_FlawView5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.uC_FlawView5.Index = 0;
            this.uC_FlawView5.Location = new System.Drawing.Point(683, 3);
            this.uC_FlawView5.Name = "uC_FlawView5";
            this.uC_FlawView5.Size = new System.Drawing.Size(165, 244);
            this.uC_FlawView5.TabIndex = 4;
            // 
            // uC_FlawView4
            // 
            this.uC_FlawView4.BackColor = System.Drawing.SystemColors.ControlDark;
            this.uC_FlawView4.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.uC_FlawView4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.uC_FlawView4.Index = 0;
            this.uC_FlawView4.Location = new System.Drawing.Point(513, 3);
            this.uC_FlawView4.Name = "uC_FlawView4";
            this.uC_FlawView4.Size = new System.Drawing.Size(164, 244);
            this.uC_FlawView4.TabIndex = 3;
            // 
            // uC_FlawView3
            // 
            this.uC_FlawView3.BackColor = System.Drawing.SystemColors.ControlDark;
            this.uC_FlawView3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.uC_FlawView3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.uC_FlawView3.Index = 0;
            this.uC_FlawView3.Location = new System.Drawing.Point(343, 3);
            this.uC_FlawView3.Name = "uC_FlawView3";
            this.uC_FlawView3.Size = new System.Drawing.Size(164, 244);
            this.uC_FlawView3.TabIndex = 2;
            // 
            // uC_FlawView2
            // 
            this.uC_FlawView2.BackColor = System.Drawing.SystemColors.ControlDark;
            this.uC_FlawView2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.uC_FlawView2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.uC_FlawView2.Index = 0;
            this.uC_FlawView2.Location = new System.Drawing.Point(173, 3);
            this.uC_FlawView2.Name = "uC_FlawView2";
            this.uC_FlawView2.Size = new System.Drawing.Size(164, 244);
            this.uC_FlawView2.TabIndex = 1;
            // 
            // uC_FlawView1
            // 
            this.uC_FlawView1.BackColor = System.Drawing.SystemColors.ControlDark;
            this.uC_FlawView1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.uC_FlawView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.uC_FlawView1.Index = 0;
            this.uC_FlawView1.Location = new System.Drawing.Point(3, 3);
            this.uC_FlawView1.Name = "uC_FlawView1";
            this.uC_FlawView1.Size = new System.Drawing.Size(164, 244);
            this.uC_FlawView1.TabIndex = 0;
            // 
            // UC_FlawViewPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "UC_FlawViewPage";
            this.Size = new System.Drawing.Size(851, 500);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private UC_FlawView uC_FlawView10;
        private UC_FlawView uC_FlawView9;
        private UC_FlawView uC_FlawView8;
        private UC_FlawView uC_FlawView7;
        private UC_FlawView uC_FlawView6;
        private UC_FlawView uC_FlawView5;
        private UC_FlawView uC_FlawView4;
        private UC_FlawView uC_FlawView3;
        private UC_FlawView uC_FlawView2;
        private UC_FlawView uC_FlawView1;
    }
}
