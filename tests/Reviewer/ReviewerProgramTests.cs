using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DaldeZo.Common.Dto;
using DaldeZo.Core.MessageBus.ServerSide;
using DaldeZo.Network;
using DaldeZo.Network.MessageBus;
using DaldeZo.Reviewer;
using DaldeZo.Reviewer.Controls;
using DaldeZo.Reviewer.Core;
using Newtonsoft.Json.Linq;
using Tests.Network;
using Xunit;
using FlawViewItem = DaldeZo.Reviewer.Core.FlawViewItem;

namespace Tests.Reviewer
{
    /// <summary>
    /// The reviewer as it starts: its shipped service set (ports and folders pointed at this test)
    /// in a working folder of its own, started, and the central-server stand-in serving the test
    /// lot. Each test opens the main window on its own thread, as the other window tests do.
    /// </summary>
    public sealed class ReviewerFixture : IDisposable
    {
        private readonly string _oldDirectory = Environment.CurrentDirectory;
        private readonly string _centralArguments;
        private Process _central;

        public string Root { get; } = Path.Combine(Path.GetTempPath(), "reviewer-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The hub the reviewer's node registers with (the one the stand-in hosts).
        /// </summary>
        public CentralServer Hub { get; }

        public ReviewerFixture()
        {
            ReviewerTestData.Create(Root);
            var app = Path.Combine(Root, "app");
            // The service set the program ships.
            var settings = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "011_DaldeZoReviewer", "Settings"));
            foreach (var file in Directory.GetFiles(settings, "*", SearchOption.AllDirectories))
                Copy(file, Path.Combine(app, file.Substring(settings.Length + 1)));

            var hubPort = TestHost.FreePort();
            var apiUri = $"net.tcp://127.0.0.1:{TestHost.FreePort()}/Server";
            Patch(app, "CentralProxy", "CentralProxyServiceConfig", "ServerUri", apiUri);
            Patch(app, "ReviewerNode", "NodeConfig", "Port", hubPort);
            Patch(app, "MaterialLib", "MaterialLibServiceConfig", "MaterialLibPath", ReviewerTestData.MaterialLib(Root));
            Patch(app, "VrsOutput", "VrsOutputServiceConfig", "OutputPath", Path.Combine(Root, "VRS"));

            Hub = new CentralServer("127.0.0.1", hubPort, DefaultSerializer.Instance);
            Assert.True(Hub.Start());
            // The stand-in runs as the program it is, so that stopping it closes its connections;
            // its own hub is not used here.
            _centralArguments = $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CentralServer.exe")}\" \"{ReviewerTestData.Results(Root)}\" --hub 127.0.0.1:{TestHost.FreePort()} --api {apiUri}";
            StartCentral();

            // The program's folders are relative to its working folder; no other test runs
            // beside this collection.
            Environment.CurrentDirectory = app;
            // Off the test's scheduler, as the window does, so that the services' loops run on
            // the thread pool.
            System.Threading.Tasks.Task.Run(() => ReviewerApp.Instance.Init()).Wait();
        }

        public void StartCentral()
        {
            _central = Process.Start(new ProcessStartInfo("mono", _centralArguments) { UseShellExecute = false, RedirectStandardOutput = true });
            var started = _central.StandardOutput.ReadLineAsync();
            Assert.True(started.Wait(30000) && started.Result != null && started.Result.StartsWith("中心服务器替身"));
        }

        public void StopCentral()
        {
            _central.Kill();
            _central.WaitForExit();
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(from, to);
        }

        private static void Patch(string app, string service, string config, string name, object value)
        {
            var file = Path.Combine(app, "Data", "Services", service, config + ".json");
            var json = JObject.Parse(File.ReadAllText(file));
            json[name] = JToken.FromObject(value);
            File.WriteAllText(file, json.ToString());
        }

        public static void WaitFor(Func<bool> done)
        {
            for (var i = 0; i < 2000 && !done(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.True(done());
        }

        public void Dispose()
        {
            // What closing the main window does; the services are let stop before the test run
            // ends (each stopping service waits for its status observer on the thread pool).
            ReviewerApp.Instance.Clean();
            SpinWait.SpinUntil(() => ReviewerApp.Instance.ServiceManager.Container.Items.All(d => d.Status == SysaLix.Service.ServiceState.Stopped), 10000);
            Thread.Sleep(1000);
            StopCentral();
            Hub.Dispose();
            Environment.CurrentDirectory = _oldDirectory;
        }
    }

    [Collection("Canvas windows")]
    public class ReviewerProgramTests : IClassFixture<ReviewerFixture>, IDisposable
    {
        private readonly ReviewerFixture _f;
        private Form _form;

        public ReviewerProgramTests(ReviewerFixture fixture)
        {
            _f = fixture;
        }

        /// <summary>
        /// Opened on the test's thread, which pumps its messages.
        /// </summary>
        private Form Form
        {
            get
            {
                if (_form == null)
                {
                    _form = new FormMain();
                    _form.Show();
                }
                return _form;
            }
        }

        /// <summary>
        /// Closing would stop the services the next test's window uses.
        /// </summary>
        public void Dispose() => _form?.Dispose();

        private T Find<T>(string name) where T : Control => (T)Form.Controls.Find(name, true).Single();

        private ListView Boards => Find<ListView>("lvBoards");

        private string StatusText(string label) => Find<StatusStrip>("statusStrip1").Items[label].Text;

        private FlawViewItem[] PageItems() => Enumerable.Range(1, 10)
            .Select(i => Find<UC_FlawView>("uC_FlawView" + i).Item).Where(d => d != null).OrderBy(d => d.Item.Index).ToArray();

        private ResultType[] Verdicts() => PageItems().Select(d => d.ResultType).ToArray();

        private void Click(string item) => Find<ToolStrip>("toolStrip2").Items[item].PerformClick();

        private void Mark(int cell, MouseButtons button) =>
            typeof(Control).GetMethod("OnMouseClick", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(Find<UC_FlawView>("uC_FlawView" + cell), new object[] { new MouseEventArgs(button, 1, 5, 5, 0) });

        /// <summary>
        /// Takes a page action and waits until every tile with a flaw has painted the flaw's verdict
        /// (under Mono the page's Refresh does not reach them by itself).
        /// </summary>
        private void Shown(Action action)
        {
            var tiles = Enumerable.Range(1, 10).Select(i => Find<UC_FlawView>("uC_FlawView" + i)).Where(d => d.Item != null).ToArray();
            var painted = new Dictionary<UC_FlawView, ResultType>();
            PaintEventHandler paint = (sender, args) => painted[(UC_FlawView)sender] = ((UC_FlawView)sender).Item.ResultType;
            foreach (var tile in tiles) tile.Paint += paint;
            action();
            ReviewerFixture.WaitFor(() => tiles.All(d => painted.TryGetValue(d, out var shown) && shown == d.Item.ResultType));
            foreach (var tile in tiles) tile.Paint -= paint;
        }

        /// <summary>
        /// Heights of the runs of rows in which the tile's client area shows text (dark pixels) on
        /// the screen, top to bottom.
        /// </summary>
        private static int[] TextLines(UC_FlawView tile)
        {
            using (var shot = new Bitmap(tile.ClientSize.Width, tile.ClientSize.Height))
            {
                using (var g = Graphics.FromImage(shot))
                    g.CopyFromScreen(tile.PointToScreen(Point.Empty), Point.Empty, shot.Size);
                var runs = new List<int> { 0 };
                for (int y = 0; y < shot.Height; y++)
                    if (Enumerable.Range(4, shot.Width - 8).Select(x => shot.GetPixel(x, y)).Any(c => Math.Max(c.R, Math.Max(c.G, c.B)) < 100))
                        runs[runs.Count - 1]++;
                    else if (runs[runs.Count - 1] > 0)
                        runs.Add(0);
                return runs.Where(d => d > 0).ToArray();
            }
        }

        /// <summary>
        /// Clicks "确认当前页" on the last page and answers the commit question (a form of this
        /// thread) once it is up.
        /// </summary>
        private void ConfirmAndCommit()
        {
            using (var timer = new System.Windows.Forms.Timer { Interval = 200 })
            {
                timer.Tick += (_, _) =>
                {
                    foreach (var box in Application.OpenForms.Cast<Form>().Where(d => d.Modal).ToArray())
                        box.DialogResult = DialogResult.OK;
                };
                timer.Start();
                Click("toolStripButton5");
            }
        }

        [Fact]
        public void StartListsBothSidesWithTheProxyReady()
        {
            ReviewerFixture.WaitFor(() => Boards.Items.Count == 2);
            Assert.Equal(new[] { "Front", "Back" }, Boards.Items.Cast<ListViewItem>().Select(d => d.SubItems[2].Text).ToArray());
            Assert.Equal(new[] { "12", "3" }, Boards.Items.Cast<ListViewItem>().Select(d => d.SubItems[4].Text).ToArray());
            ReviewerFixture.WaitFor(() => StatusText("lblCentral") == "主控: 已连接");
            ReviewerFixture.WaitFor(() => StatusText("lblLot") == "批次: " + ReviewerTestData.Lot);
        }

        [Fact]
        public void ReviewMarksPagesCommitsToVrsAndOpensTheNextSide()
        {
            ReviewerFixture.WaitFor(() => Boards.Items.Count == 2);
            Boards.Items[0].Selected = true;
            ReviewerFixture.WaitFor(() => PageItems().Length == 10);

            Mark(1, MouseButtons.Left);
            Mark(2, MouseButtons.Right);
            Assert.Equal(new[] { ResultType.NG, ResultType.OK, ResultType.None }, Verdicts().Take(3).ToArray());
            Shown(() => Click("toolStripButton1"));       // 反转结果: an unmarked flaw becomes OK
            Assert.Equal(new[] { ResultType.OK, ResultType.NG, ResultType.OK }, Verdicts().Take(3).ToArray());
            Shown(() => Click("toolStripButton2"));       // 全部假点
            Assert.All(Verdicts(), d => Assert.Equal(ResultType.OK, d));
            Shown(() => Click("toolStripSplitButton1")); // 全部真点
            Assert.All(Verdicts(), d => Assert.Equal(ResultType.NG, d));
            // The verdict line ("真点") shows as tall as the line above it, inside the border.
            var lines = TextLines(Find<UC_FlawView>("uC_FlawView1"));
            Assert.Equal(lines[lines.Length - 2], lines[lines.Length - 1]);
            Mark(4, MouseButtons.Right);

            Click("toolStripButton5");      // 确认当前页
            Assert.Equal(new[] { 10, 11 }, PageItems().Select(d => d.Item.Index).ToArray());
            Assert.Equal(new[] { ResultType.None, ResultType.None }, Verdicts());
            Click("toolStripButton4");      // <上一页
            Assert.Equal(ResultType.OK, Verdicts()[3]);
            Click("toolStripButton5");

            // 假点排除模式: the unmarked flaws of the last page count as true.
            ConfirmAndCommit();
            var sideA = Path.Combine(ReviewerTestData.Results(_f.Root), "0001-A", "ReviewerData.json");
            ReviewerFixture.WaitFor(() => Boards.Items[0].SubItems[6].Text == "Finished");
            // Saved again once the export has finished.
            ReviewerFixture.WaitFor(() => File.ReadAllText(sideA).Contains("\"Status\":" + (int)VrsExportStatus.Finished));
            var saved = JObject.Parse(File.ReadAllText(sideA));
            Assert.Equal(11, (int)saved["FinalFlaws"]);
            Assert.Equal((int)ResultType.OK, (int)saved["Flaws"][3]["ResultType"]);
            Assert.Equal((int)ResultType.NG, (int)saved["Flaws"][11]["ResultType"]);

            var vrsFolder = Path.Combine(_f.Root, "VRS", ReviewerTestData.Lot, "1");
            var vrs = JObject.Parse(File.ReadAllText(Path.Combine(vrsFolder, "A1.vrs")));
            Assert.Equal(ReviewerTestData.PixelSize, (float)vrs["PixelSize"]);
            Assert.Equal(11, vrs["Defects"].Count());
            // Flaw 0 at (150, 120) of a 2000 x 1500 CAD image: nanometres, Y from the bottom.
            Assert.Equal(150 * 5000f, (float)vrs["Defects"][0]["X"]);
            Assert.Equal((1500 - 120) * 5000f, (float)vrs["Defects"][0]["Y"]);
            using (var cam = new System.Drawing.Bitmap(Path.Combine(vrsFolder, "A_thumbnail_CAM.jpg")))
                Assert.Equal(new System.Drawing.Size(200, 150), cam.Size);

            // The back side opens; 真点确认模式 counts its unmarked flaws as false.
            ReviewerFixture.WaitFor(() => Boards.SelectedIndices.Cast<int>().SingleOrDefault() == 1 && PageItems().Length == 3);
            Shown(() => ((ToolStripComboBox)Find<ToolStrip>("toolStrip2").Items["toolStripComboBox1"]).SelectedIndex = 1);
            Mark(1, MouseButtons.Left);
            ConfirmAndCommit();
            ReviewerFixture.WaitFor(() => Boards.Items[1].SubItems[6].Text == "Finished");
            Assert.Equal("1", Boards.Items[1].SubItems[5].Text);
            Assert.Single(JObject.Parse(File.ReadAllText(Path.Combine(vrsFolder, "B1.vrs")))["Defects"]);
        }

        [Fact]
        public void LosingTheCentralServerKeepsTheListAndReconnects()
        {
            ReviewerFixture.WaitFor(() => StatusText("lblCentral") == "主控: 已连接" && Boards.Items.Count == 2);
            _f.StopCentral();
            ReviewerFixture.WaitFor(() => StatusText("lblCentral") == "主控: 未连接");
            Assert.Equal(2, Boards.Items.Count);
            _f.StartCentral();
            ReviewerFixture.WaitFor(() => StatusText("lblCentral") == "主控: 已连接");
            Assert.Equal(2, Boards.Items.Count);
        }

        [Fact]
        public void NodeRegistersWithTheHubAndSendsItsPerformance()
        {
            ReviewerFixture.WaitFor(() => { lock (_f.Hub.NodeClients) return _f.Hub.NodeClients.Any(d => d.NodeType == NodeType.Reviewer && d.PerformanceInfo.TotalMemoryMBytes > 0); });
            ReviewerFixture.WaitFor(() => StatusText("lblNode") == "节点: 在线确认节点@127.0.0.1 已连接");
        }
    }
}
