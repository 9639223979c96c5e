/*
 * Runs the app's Init on a worker thread, then back on the UI thread fills the side list from the
 * board manager and follows its changes. Selecting a row builds a BoardSideContext and
 * BoardSideViewModel and binds them to the review view; a commit there selects the next row, which
 * opens that side in turn. Events raised on other threads reach the controls only through Post,
 * and a timer refreshes the status bar.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

using DaldeZo.Reviewer.Core;
using DaldeZo.Reviewer.Modules;
using DaldeZo.Reviewer.Properties;
using SysaLix.Briterio._;
using SysaLix.Service;

namespace DaldeZo.Reviewer
{
    /// <summary>
    /// 主窗口: the lot's board sides on the left, the review of the selected side on the right,
    /// the log below the list and the central server, node and machine status at the bottom.
    /// </summary>
    internal class FormMain : Form
    {
        private readonly ReviewerApp _app = ReviewerApp.Instance;

        private BoardSideViewModel _current;

        public FormMain()
        {
            InitializeComponent();
            Text = _app.AppName;
            _app.Message += OnAppMessage;
            uC_BoardSideContextView1.BoardSideCommit += OnBoardSideCommit;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The timer starts before Init has finished, so UpdateStatus may run while services
            // are still null, and each service it reads is null-checked; Init's outcome reaches
            // OnInitialized whether it succeeded or threw, with t.Exception null on success.
            timer1.Start();
            // Services are restored and started off the UI thread.
            Task.Run(() => _app.Init()).ContinueWith(t => BeginInvoke(new Action(() => OnInitialized(t.Exception))));
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // The timer and log handler are detached before Clean, so neither runs against
            // services that are being shut down.
            timer1.Stop();
            _app.Message -= OnAppMessage;
            _app.Clean();
            base.OnFormClosed(e);
        }

        private void OnInitialized(Exception error)
        {
            if (error != null)
            {
                // GetBaseException unwraps the task's AggregateException to its innermost cause,
                // so the log shows that message rather than the wrapper's.
                AddLog(new LogMessage(_app.AppName, "初始化失败: " + error.GetBaseException().Message, MessageLevel.Error));
                return;
            }
            if (_app.Server != null)
                _app.Server.StatusChanged += (s, e) => Post(UpdateStatus);
            var boards = _app.BoardManagerService;
            if (boards == null)
            {
                AddLog(new LogMessage(_app.AppName, "未配置板面管理服务", MessageLevel.Error));
                return;
            }
            // The board manager changes the list on its own thread; rows follow on this one.
            boards.BoardSideList.ListChanged += (s, e) => Post(() => OnBoardListChanged(e));
            // The list is subscribed before this snapshot is read, so no side added meanwhile is
            // missed; such a side may come both ways, which AddRow's check absorbs.
            foreach (var item in boards.BoardSideList.ToArray())
                AddRow(item);
            UpdateStatus();
        }

        private void OnBoardListChanged(ListEventArgs<BoardSideItem> e)
        {
            // Insert appends like Add instead of placing the row at its index; any other action
            // leaves the rows as they are.
            switch (e.Action)
            {
                case ListAction.Add:
                case ListAction.Insert:
                    AddRow(e.NewItem);
                    break;
                case ListAction.Clear:
                    lvBoards.Items.Clear();
                    break;
            }
        }

        private void AddRow(BoardSideItem item)
        {
            // A side added while the list was first read arrives twice.
            foreach (ListViewItem existing in lvBoards.Items)
                if (existing.Tag == item) return;
            // Seven empty strings give the row the seven subitems UpdateRow fills, one per column
            // of lvBoards.
            var row = new ListViewItem(new string[7]) { Tag = item };
            lvBoards.Items.Add(row);
            UpdateRow(row);
            item.PropertyChanged += (s, e) => Post(() => UpdateRow(row));
        }

        private static void UpdateRow(ListViewItem row)
        {
            var item = (BoardSideItem)row.Tag;
            row.SubItems[0].Text = item.LotNumber;
            row.SubItems[1].Text = item.SequenceNO.ToString();
            row.SubItems[2].Text = item.BoardSide.ToString();
            row.SubItems[3].Text = item.Status.ToString();
            row.SubItems[4].Text = item.FlawCount.ToString();
            row.SubItems[5].Text = item.FinalFlaws.ToString();
            row.SubItems[6].Text = item.VrsStatus.ToString();
            // Index 0 is the green block and 1 the red block, by the order the images are added to
            // imageList1.
            row.ImageIndex = item.VrsStatus == DaldeZo.Common.Dto.VrsExportStatus.Finished ? 0 : 1;
        }

        private void lvBoards_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lvBoards.SelectedItems.Count != 1) return;
            // Reselecting the side already open does nothing; before any side is open _current is
            // null and every selection opens one.
            if (lvBoards.SelectedItems[0].Tag is BoardSideItem item && item != _current?.BoardSideContext.BoardSideItem)
                OpenBoardSide(item);
        }

        private void OpenBoardSide(BoardSideItem item)
        {
            var context = new BoardSideContext(item, _app.BoardManagerService.ResultPath);
            // The operation mode carries over from the side shown before, and is Inspection for
            // the first.
            var viewModel = new BoardSideViewModel(context, _app.MaterialLibService, _app.Vrs)
            {
                OperationMode = _current?.OperationMode ?? OperationMode.Inspection
            };
            var result = viewModel.Init();
            if (!result.Success)
                AddLog(new LogMessage(_app.AppName, $"板面 {item.Id} 打开失败: {result.Message}", MessageLevel.Error));
            // A failed Init is only logged; the view model still becomes current and is bound.
            _current = viewModel;
            uC_BoardSideContextView1.Bind(viewModel);
        }

        /// <summary>
        /// After a side is committed the next one in the list opens.
        /// </summary>
        private void OnBoardSideCommit(object sender, EventArgs e)
        {
            // With nothing selected index is -1, so the first row is chosen; with 5 rows and row 4
            // selected, 5 >= 5 and nothing changes. Selecting raises SelectedIndexChanged, which
            // opens the side.
            var index = lvBoards.SelectedIndices.Count == 1 ? lvBoards.SelectedIndices[0] : -1;
            if (index + 1 >= lvBoards.Items.Count) return;
            lvBoards.Items[index + 1].Selected = true;
            lvBoards.Items[index + 1].EnsureVisible();
        }

        private void OnAppMessage(object sender, LogMessage e) => Post(() => AddLog(e));

        /// <summary>
        /// Runs the action on this window's thread unless the window is gone.
        /// </summary>
        private void Post(Action action)
        {
            // Actions posted before the handle exists or after disposal are dropped; BeginInvoke
            // does not wait for the action to run.
            if (IsHandleCreated && !IsDisposed)
                BeginInvoke(action);
        }

        private void AddLog(LogMessage e)
        {
            // The log keeps at most 501 lines: at 501 the oldest is removed before the new one is
            // added, at 500 the line is just added.
            if (lstLog.Items.Count > 500)
                lstLog.Items.RemoveAt(0);
            lstLog.Items.Add($"{e.Time:HH:mm:ss} [{e.Level}] {e.Source}: {e.Content}");
            lstLog.TopIndex = lstLog.Items.Count - 1;
        }

        private void UpdateStatus()
        {
            var proxy = _app.CentralProxyService;
            lblCentral.Text = proxy == null ? "主控: 未配置" : proxy.IsReady ? "主控: 已连接" : "主控: 未连接";
            lblCentral.ForeColor = proxy?.IsReady == true ? Color.DarkGreen : Color.Red;
            var node = _app.Server;
            lblNode.Text = node == null ? "节点: 未配置" : $"节点: {node.NodeName}@{node.HostName} {(node.Connected ? "已连接" : "未连接")}";
            lblNode.ForeColor = node?.Connected == true ? Color.DarkGreen : Color.Red;
            var monitor = _app.PerformanceMonitor;
            if (monitor != null)
                lblPerformance.Text = $"CPU {monitor.CpuValue:F0}%  内存 {monitor.UsedMemoryMBytes / 1024:F1}/{monitor.TotalMemoryMBytes / 1024:F1} GB  磁盘 {monitor.DiskValue:F0}%";
            lblLot.Text = "批次: " + _app.BoardManagerService?.LotNumber;
        }

        private void timer1_Tick(object sender, EventArgs e) => UpdateStatus();

        private void 服务管理ToolStripMenuItem_Click(object sender, EventArgs e) => _app.ShowServiceMgr();

        private void 依赖配置ToolStripMenuItem_Click(object sender, EventArgs e) => _app.ShowDevConfig();

        private void 退出ToolStripMenuItem_Click(object sender, EventArgs e) => Close();

        #region Windows Form Designer generated code

        private IContainer components = null;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem 系统ToolStripMenuItem;
        private ToolStripMenuItem 服务管理ToolStripMenuItem;
        private ToolStripMenuItem 依赖配置ToolStripMenuItem;
        private ToolStripMenuItem 退出ToolStripMenuItem;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel lblCentral;
        private ToolStripStatusLabel lblNode;
        private ToolStripStatusLabel lblLot;
        private ToolStripStatusLabel lblPerformance;
        private SplitContainer splitContainer1;
        private SplitContainer splitContainer2;
        private ListView lvBoards;
        private ListBox lstLog;
        private ImageList imageList1;
        private UC_BoardSideContextView uC_BoardSideContextView1;
        /// <summary>
        /// A Windows Forms timer, ticking every 1000 ms on the UI thread, so timer1_Tick updates
        /// the labels without Post.
        /// </summary>
        private Timer timer1;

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
            this.components = new Container();
            this.menuStrip1 = new MenuStrip();
            this.系统ToolStripMenuItem = new ToolStripMenuItem();
            this.服务管理ToolStripMenuItem = new ToolStripMenuItem();
            this.依赖配置ToolStripMenuItem = new ToolStripMenuItem();
            this.退出ToolStripMenuItem = new ToolStripMenuItem();
            this.statusStrip1 = new StatusStrip();
            this.lblCentral = new ToolStripStatusLabel();
            this.lblNode = new ToolStripStatusLabel();
            this.lblLot = new ToolStripStatusLabel();
            this.lblPerformance = new ToolStripStatusLabel();
            this.splitContainer1 = new SplitContainer();
            this.splitContainer2 = new SplitContainer();
            this.lvBoards = new ListView();
            this.lstLog = new ListBox();
            this.imageList1 = new ImageList(this.components);
            this.uC_BoardSideContextView1 = new UC_BoardSideContextView();
            this.timer1 = new Timer(this.components);
            this.menuStrip1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new ToolStripItem[] { this.系统ToolStripMenuItem });
            this.menuStrip1.Location = new Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new Size(1400, 24);
            this.系统ToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                this.服务管理ToolStripMenuItem,
                this.依赖配置ToolStripMenuItem,
                new ToolStripSeparator(),
                this.退出ToolStripMenuItem});
            this.系统ToolStripMenuItem.Name = "系统ToolStripMenuItem";
            this.系统ToolStripMenuItem.Text = "系统(&S)";
            this.服务管理ToolStripMenuItem.Name = "服务管理ToolStripMenuItem";
            this.服务管理ToolStripMenuItem.Text = "服务管理";
            this.服务管理ToolStripMenuItem.Click += new EventHandler(this.服务管理ToolStripMenuItem_Click);
            this.依赖配置ToolStripMenuItem.Name = "依赖配置ToolStripMenuItem";
            this.依赖配置ToolStripMenuItem.Text = "依赖配置";
            this.依赖配置ToolStripMenuItem.Click += new EventHandler(this.依赖配置ToolStripMenuItem_Click);
            this.退出ToolStripMenuItem.Name = "退出ToolStripMenuItem";
            this.退出ToolStripMenuItem.Text = "退出";
            this.退出ToolStripMenuItem.Click += new EventHandler(this.退出ToolStripMenuItem_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new ToolStripItem[] { this.lblCentral, this.lblNode, this.lblLot, this.lblPerformance });
            this.statusStrip1.Location = new Point(0, 878);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new Size(1400, 22);
            this.lblCentral.Name = "lblCentral";
            this.lblCentral.Text = "主控: 未连接";
            this.lblNode.Name = "lblNode";
            this.lblNode.Text = "节点: 未连接";
            this.lblLot.Name = "lblLot";
            this.lblLot.Text = "批次:";
            this.lblPerformance.Name = "lblPerformance";
            this.lblPerformance.Spring = true;
            this.lblPerformance.TextAlign = ContentAlignment.MiddleRight;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = DockStyle.Fill;
            this.splitContainer1.Location = new Point(0, 24);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Panel1.Controls.Add(this.splitContainer2);
            this.splitContainer1.Panel2.Controls.Add(this.uC_BoardSideContextView1);
            this.splitContainer1.Size = new Size(1400, 854);
            this.splitContainer1.SplitterDistance = 330;
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = DockStyle.Fill;
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Orientation = Orientation.Horizontal;
            this.splitContainer2.Panel1.Controls.Add(this.lvBoards);
            this.splitContainer2.Panel2.Controls.Add(this.lstLog);
            this.splitContainer2.Size = new Size(330, 854);
            this.splitContainer2.SplitterDistance = 560;
            // 
            // imageList1
            // 
            this.imageList1.ColorDepth = ColorDepth.Depth32Bit;
            this.imageList1.ImageSize = new Size(16, 16);
            this.imageList1.Images.Add(Resources.block_light_green);
            this.imageList1.Images.Add(Resources.block_red);
            // 
            // lvBoards
            // 
            this.lvBoards.Columns.Add("批次", 80);
            this.lvBoards.Columns.Add("序号", 45);
            this.lvBoards.Columns.Add("板面", 50);
            this.lvBoards.Columns.Add("状态", 65);
            this.lvBoards.Columns.Add("缺陷", 45);
            this.lvBoards.Columns.Add("真点", 45);
            this.lvBoards.Columns.Add("VRS", 65);
            this.lvBoards.Dock = DockStyle.Fill;
            this.lvBoards.FullRowSelect = true;
            this.lvBoards.HideSelection = false;
            this.lvBoards.MultiSelect = false;
            this.lvBoards.Name = "lvBoards";
            this.lvBoards.SmallImageList = this.imageList1;
            this.lvBoards.View = View.Details;
            this.lvBoards.SelectedIndexChanged += new EventHandler(this.lvBoards_SelectedIndexChanged);
            // 
            // lstLog
            // 
            this.lstLog.Dock = DockStyle.Fill;
            this.lstLog.HorizontalScrollbar = true;
            this.lstLog.IntegralHeight = false;
            this.lstLog.Name = "lstLog";
            // 
            // uC_BoardSideContextView1
            // 
            this.uC_BoardSideContextView1.Dock = DockStyle.Fill;
            this.uC_BoardSideContextView1.Name = "uC_BoardSideContextView1";
            // 
            // timer1
            // 
            this.timer1.Interval = 1000;
            this.timer1.Tick += new EventHandler(this.timer1_Tick);
            // 
            // FormMain
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1360, 820);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "FormMain";
            this.StartPosition = FormStartPosition.Manual;
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            this.splitContainer2.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
