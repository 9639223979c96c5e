using System;
using System.Diagnostics;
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
    /// in a working folder of its own, the central-server stand-in serving the test lot, and the
    /// main window running its own message loop.
    /// </summary>
    public sealed class ReviewerFixture : IDisposable
    {
        private readonly string _oldDirectory = Environment.CurrentDirectory;
        private readonly Thread _uiThread;

        public string Root { get; } = Path.Combine(Path.GetTempPath(), "reviewer-" + Guid.NewGuid().ToString("N"));
        private readonly string _centralArguments;
        private Process _central;

        /// <summary>
        /// The hub the reviewer's node registers with (the one the stand-in hosts).
        /// </summary>
        public CentralServer Hub { get; }
        public string ApiUri { get; }
        public Form Form { get; private set; }

        public ReviewerFixture()
        {
            ReviewerTestData.Create(Root);
            var app = Path.Combine(Root, "app");
            // The service set the program ships.
            var settings = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "011_DaldeZoReviewer", "Settings"));
            foreach (var file in Directory.GetFiles(settings, "*", SearchOption.AllDirectories))
                Copy(file, Path.Combine(app, file.Substring(settings.Length + 1)));

            var hubPort = TestHost.FreePort();
            ApiUri = $"net.tcp://127.0.0.1:{TestHost.FreePort()}/Server";
            Patch(app, "CentralProxy", "CentralProxyServiceConfig", "ServerUri", ApiUri);
            Patch(app, "ReviewerNode", "NodeConfig", "Port", hubPort);
            Patch(app, "MaterialLib", "MaterialLibServiceConfig", "MaterialLibPath", ReviewerTestData.MaterialLib(Root));
            Patch(app, "VrsOutput", "VrsOutputServiceConfig", "OutputPath", Path.Combine(Root, "VRS"));

            Hub = new CentralServer("127.0.0.1", hubPort, DefaultSerializer.Instance);
            Assert.True(Hub.Start());
            // The stand-in runs as the program it is, so that stopping it closes its connections;
            // its own hub is not used here.
            _centralArguments = $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CentralServer.exe")}\" \"{ReviewerTestData.Results(Root)}\" --hub 127.0.0.1:{TestHost.FreePort()} --api {ApiUri}";
            StartCentral();

            // The program's folders are relative to its working folder; no other test runs
            // beside this collection.
            Environment.CurrentDirectory = app;
            var shown = new ManualResetEventSlim();
            _uiThread = new Thread(() =>
            {
                Form = new FormMain();
                Form.Shown += (s, e) => shown.Set();
                Application.Run(Form);
            });
            _uiThread.SetApartmentState(ApartmentState.STA);
            _uiThread.IsBackground = true;
            _uiThread.Start();
            Assert.True(shown.Wait(30000));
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

        /// <summary>
        /// Runs on the window's thread.
        /// </summary>
        public T Ui<T>(Func<Form, T> func) => (T)Form.Invoke(func, Form);

        public void Ui(Action<Form> action) => Form.Invoke(action, Form);

        public T Find<T>(string name) where T : Control => Ui(f => (T)f.Controls.Find(name, true).Single());

        public void WaitFor(Func<bool> done, int ms = 20000) => Assert.True(SpinWait.SpinUntil(done, ms));

        public void Dispose()
        {
            // Closing would end the window's message loop, which under Mono upsets the modal
            // dialogs of the window tests after this one: the window is hidden and the services
            // stopped as closing does.
            Ui(f => f.Hide());
            ReviewerApp.Instance.Clean();
            StopCentral();
            Hub.Dispose();
            Environment.CurrentDirectory = _oldDirectory;
        }
    }

    [Collection("Canvas windows")]
    public class ReviewerProgramTests : IClassFixture<ReviewerFixture>
    {
        private readonly ReviewerFixture _f;

        public ReviewerProgramTests(ReviewerFixture fixture)
        {
            _f = fixture;
        }

        private ListView Boards => _f.Find<ListView>("lvBoards");

        private string StatusText(string label) => _f.Ui(f => f.Controls.OfType<StatusStrip>().Single().Items[label].Text);

        private FlawViewItem[] PageItems() => _f.Ui(f => Enumerable.Range(1, 10)
            .Select(i => ((UC_FlawView)f.Controls.Find("uC_FlawView" + i, true).Single()).Item)
            .OrderBy(d => d == null ? int.MaxValue : d.Item.Index).Where(d => d != null).ToArray());

        private void Click(string item) => _f.Ui(f => ((ToolStrip)f.Controls.Find("toolStrip2", true).Single()).Items[item].PerformClick());

        private void Mark(int cell, MouseButtons button) => _f.Ui(f =>
        {
            var view = f.Controls.Find("uC_FlawView" + cell, true).Single();
            typeof(Control).GetMethod("OnMouseClick", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(view, new object[] { new MouseEventArgs(button, 1, 5, 5, 0) });
        });

        private ResultType[] Verdicts() => PageItems().Select(d => d.ResultType).ToArray();

        /// <summary>
        /// Clicks "确认当前页" on the last page and answers the commit question.
        /// </summary>
        private void ConfirmAndCommit()
        {
            _f.Form.BeginInvoke(new Action(() => Click("toolStripButton5")));
            _f.WaitFor(() => _f.Ui(f => Application.OpenForms.Count > 1));
            _f.Ui(f => Application.OpenForms.Cast<Form>().Single(d => d != f).DialogResult = DialogResult.OK);
        }

        [Fact]
        public void StartListsBothSidesWithTheProxyReady()
        {
            _f.WaitFor(() => _f.Ui(f => Boards.Items.Count) == 2);
            Assert.Equal(new[] { "Front", "Back" }, _f.Ui(f => Boards.Items.Cast<ListViewItem>().Select(d => d.SubItems[2].Text).ToArray()));
            Assert.Equal(new[] { "12", "3" }, _f.Ui(f => Boards.Items.Cast<ListViewItem>().Select(d => d.SubItems[4].Text).ToArray()));
            _f.WaitFor(() => StatusText("lblCentral") == "主控: 已连接");
            _f.WaitFor(() => StatusText("lblLot") == "批次: " + ReviewerTestData.Lot);
        }

        [Fact]
        public void ReviewMarksPagesCommitsToVrsAndOpensTheNextSide()
        {
            _f.WaitFor(() => _f.Ui(f => Boards.Items.Count) == 2);
            _f.Ui(f => Boards.Items[0].Selected = true);
            _f.WaitFor(() => PageItems().Length == 10);
            Assert.NotNull(_f.Ui(f => ((UC_FlawView)f.Controls.Find("uC_FlawView1", true).Single()).Item.BoardSideContext));

            Mark(1, MouseButtons.Left);
            Mark(2, MouseButtons.Right);
            Assert.Equal(new[] { ResultType.NG, ResultType.OK, ResultType.None }, Verdicts().Take(3).ToArray());
            Click("toolStripButton1");      // 反转结果: an unmarked flaw becomes OK
            Assert.Equal(new[] { ResultType.OK, ResultType.NG, ResultType.OK }, Verdicts().Take(3).ToArray());
            Click("toolStripButton2");      // 全部假点
            Assert.All(Verdicts(), d => Assert.Equal(ResultType.OK, d));
            Click("toolStripSplitButton1"); // 全部真点
            Assert.All(Verdicts(), d => Assert.Equal(ResultType.NG, d));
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
            _f.WaitFor(() => _f.Ui(f => Boards.Items[0].SubItems[6].Text) == "Finished");
            // Saved again once the export has finished.
            _f.WaitFor(() => File.ReadAllText(sideA).Contains("\"Status\":" + (int)VrsExportStatus.Finished));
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
            _f.WaitFor(() => _f.Ui(f => Boards.SelectedIndices.Cast<int>().SingleOrDefault()) == 1 && PageItems().Length == 3);
            _f.Ui(f => ((ToolStripComboBox)((ToolStrip)f.Controls.Find("toolStrip2", true).Single()).Items["toolStripComboBox1"]).SelectedIndex = 1);
            Mark(1, MouseButtons.Left);
            ConfirmAndCommit();
            _f.WaitFor(() => _f.Ui(f => Boards.Items[1].SubItems[6].Text) == "Finished");
            Assert.Equal("1", _f.Ui(f => Boards.Items[1].SubItems[5].Text));
            Assert.Single(JObject.Parse(File.ReadAllText(Path.Combine(vrsFolder, "B1.vrs")))["Defects"]);
        }

        [Fact]
        public void LosingTheCentralServerKeepsTheListAndReconnects()
        {
            _f.WaitFor(() => StatusText("lblCentral") == "主控: 已连接");
            _f.WaitFor(() => _f.Ui(f => Boards.Items.Count) == 2);
            _f.StopCentral();
            _f.WaitFor(() => StatusText("lblCentral") == "主控: 未连接");
            Assert.Equal(2, _f.Ui(f => Boards.Items.Count));
            _f.StartCentral();
            _f.WaitFor(() => StatusText("lblCentral") == "主控: 已连接");
            Assert.Equal(2, _f.Ui(f => Boards.Items.Count));
        }

        [Fact]
        public void NodeRegistersWithTheHubAndSendsItsPerformance()
        {
            _f.WaitFor(() => { lock (_f.Hub.NodeClients) return _f.Hub.NodeClients.Any(d => d.NodeType == NodeType.Reviewer && d.PerformanceInfo.TotalMemoryMBytes > 0); });
            Assert.Equal("节点: 在线确认节点@127.0.0.1 已连接", StatusText("lblNode"));
        }
    }
}
