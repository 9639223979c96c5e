/*
 * Runs the node's main window. The constructor subscribes to the app's message and
 * server-initialized events. Loading starts app initialization on a worker thread, and closing
 * unsubscribes and cleans the app up. Handlers called from other threads switch to the UI thread
 * with BeginInvoke before touching controls, and a one-second timer refreshes the machine-load
 * label.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using SysaLix.Service;

namespace DaldeZo.InspectorServer
{
    /// <summary>
    /// Main window of the node: the log of the app's messages, the node's connection to the
    /// central server, the machine's load, and the service manager and dependency config.
    /// </summary>
    internal sealed class FormMain : Form
    {
        /// <summary>
        /// The log keeps only the newest 1000 entries.
        /// </summary>
        private const int MaxLogItems = 1000;
        private readonly InspectorServerApp _app = InspectorServerApp.Instance;
        private readonly ListView _log = new ListView();
        private readonly ToolStripStatusLabel _nodeLabel = new ToolStripStatusLabel("节点: 未初始化");
        private readonly ToolStripStatusLabel _perfLabel = new ToolStripStatusLabel();
        private readonly Timer _timer = new Timer { Interval = 1000 };

        public FormMain()
        {
            Text = _app.AppName;
            ClientSize = new Size(900, 560);
            StartPosition = FormStartPosition.CenterScreen;

            var menu = new MenuStrip();
            menu.Items.Add(new ToolStripMenuItem("服务管理", null, (s, e) => _app.ShowServiceMgr()));
            menu.Items.Add(new ToolStripMenuItem("依赖配置", null, (s, e) => _app.ShowDevConfig()));
            menu.Items.Add(new ToolStripMenuItem("清除图像", null, (s, e) => _app.ClearImages()));

            _log.Dock = DockStyle.Fill;
            _log.View = View.Details;
            _log.FullRowSelect = true;
            _log.Columns.Add("时间", 150);
            _log.Columns.Add("来源", 160);
            _log.Columns.Add("级别", 70);
            _log.Columns.Add("内容", 500);

            var status = new StatusStrip();
            _perfLabel.Spring = true;
            _perfLabel.TextAlign = ContentAlignment.MiddleRight;
            status.Items.Add(_nodeLabel);
            status.Items.Add(_perfLabel);

            Controls.Add(_log);
            Controls.Add(status);
            Controls.Add(menu);
            MainMenuStrip = menu;

            _app.Message += OnAppMessage;
            _app.ServerInitialized += OnServerInitialized;
            _timer.Tick += (s, e) => ShowPerformance();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Init runs off the UI thread so the window stays responsive. Success or failure
            // reaches the log through the app's message event, like any other message.
            Task.Run(() =>
            {
                try
                {
                    _app.Init();
                    _app.OnMessage(new LogMessage(_app.AppName, "初始化完成", MessageLevel.Info));
                }
                catch (Exception ex)
                {
                    _app.OnMessage(new LogMessage(_app.AppName, "初始化失败->" + ex.Message, MessageLevel.Error));
                }
            });
            _timer.Start();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            _timer.Stop();
            _app.Message -= OnAppMessage;
            _app.ServerInitialized -= OnServerInitialized;
            // The status handler exists only once the server exists, so it is detached only in
            // that case.
            if (_app.Server != null) _app.Server.StatusChanged -= OnNodeStatusChanged;
            _app.Clean();
            base.OnFormClosing(e);
        }

        private void OnAppMessage(object sender, LogMessage e)
        {
            // Messages raised before the handle exists or after disposal are dropped, because
            // BeginInvoke needs a live window handle.
            if (!IsHandleCreated || IsDisposed) return;
            BeginInvoke((Action)(() =>
            {
                var item = new ListViewItem(new[] { e.Time.ToString("yyyy-MM-dd HH:mm:ss"), e.Source, e.Level.ToString(), e.Content });
                // Warnings and anything more severe are shown in red.
                if (e.Level >= MessageLevel.Warning) item.ForeColor = Color.Red;
                // Newest first: each entry goes to the top. When the count reaches 1001, the item
                // at index 1000, the oldest, is removed, so the list stays at 1000.
                _log.Items.Insert(0, item);
                if (_log.Items.Count > MaxLogItems) _log.Items.RemoveAt(MaxLogItems);
            }));
        }

        private void OnServerInitialized(object sender, EventArgs e)
        {
            // The node is subscribed only after the server exists, and its status is shown once
            // right away.
            _app.Server.StatusChanged += OnNodeStatusChanged;
            BeginInvoke((Action)ShowNodeStatus);
        }

        private void OnNodeStatusChanged(object sender, EventArgs e)
        {
            if (!IsHandleCreated || IsDisposed) return;
            BeginInvoke((Action)ShowNodeStatus);
        }

        private void ShowNodeStatus()
        {
            var server = _app.Server;
            _nodeLabel.Text = $"节点: {server.NodeName} | 中心服务器: {server.HostName} | {(server.Connected ? "已连接" : "未连接")}";
            // Green when connected, red otherwise.
            _nodeLabel.ForeColor = server.Connected ? Color.Green : Color.Red;
        }

        private void ShowPerformance()
        {
            var monitor = _app.PerformanceMonitor;
            // Without a performance monitor the label says so. Otherwise CPU, used and total
            // memory in MB, and disk are shown rounded to whole numbers.
            _perfLabel.Text = monitor == null
                ? "性能监视: 无"
                : $"CPU {monitor.CpuValue:F0}% | 内存 {monitor.UsedMemoryMBytes:F0}/{monitor.TotalMemoryMBytes:F0} MB | 磁盘 {monitor.DiskValue:F0}%";
        }
    }
}
