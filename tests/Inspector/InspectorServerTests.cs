using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DaldeZo.Common.Dto;
using DaldeZo.Common.Material;
using DaldeZo.Core;
using DaldeZo.Core.Inspector;
using DaldeZo.Core.MessageBus.ServerSide;
using DaldeZo.InspectorServer;
using DaldeZo.InspectorServer.Services.MaterialLib;
using DaldeZo.Network;
using DaldeZo.Network.MessageBus;
using DaldeZo.Network.WCF;
using SysaLix.Imaging;
using SysaLix.Service;
using Xunit;
using static Tests.Inspector.InspectorTestData;
using static Tests.Utility.TestImages;

namespace Tests.Inspector
{
    [Collection("Canvas windows")]
    public class InspectorProgramTests
    {
        // The app is built once per process from the current directory, as Main has set it. Read
        // through reflection: Mono runs the type's initializer when it compiles a method that
        // reads the field, before the directory is set.
        private static InspectorServerApp AppIn(string dir)
        {
            var cwd = Environment.CurrentDirectory;
            Environment.CurrentDirectory = dir;
            try
            {
                return (InspectorServerApp)typeof(InspectorServerApp).GetField(nameof(InspectorServerApp.Instance)).GetValue(null);
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
        }

        [Fact]
        public void Start_opens_the_main_window_with_the_shipped_services_the_node_on_the_bus_and_the_inspection_host()
        {
            var lib = NewDir("inspector-lib");
            var dir = NewDir("inspector-app");
            ushort inspectorPort = FreePort(), hubPort = FreePort();
            ShippedServiceSet(dir, inspectorPort, hubPort, lib);
            using (var hub = new CentralServer("127.0.0.1", hubPort, DefaultSerializer.Instance))
            {
                Assert.True(hub.Start());
                var app = AppIn(dir);
                using (var form = new FormMain())
                {
                    form.Show();
                    var log = form.Controls.OfType<ListView>().Single();
                    var status = form.Controls.OfType<StatusStrip>().Single();
                    Assert.Equal("分析运算节点", form.Text);
                    Assert.True(Pump(() => status.Items[0].Text.EndsWith("已连接") && status.Items[1].Text.StartsWith("CPU")
                        && log.Items.Cast<ListViewItem>().Any(i => i.SubItems[3].Text == "初始化完成")
                        && app.ServiceManager.Container.Items.Count(i => i.Status == ServiceState.Running) == 4, 20000),
                        string.Join(",", app.ServiceManager.Container.Items.Select(i => i.Name + "=" + i.Status + "/" + (i.ServiceInstance != null))) + " P:" + string.Join(",", app.ServiceManager.Registry.Providers.Select(p => p.GetType().Name)) + " F:" + string.Join(",", Directory.GetFiles(dir, "*", SearchOption.AllDirectories)) + status.Items[0].Text + " | " + string.Join(" ; ", log.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text + ":" + i.SubItems[3].Text)));
                    Assert.Contains(log.Items.Cast<ListViewItem>(), i => i.SubItems[3].Text == $"检测服务已启动->net.tcp://127.0.0.1:{inspectorPort}/InspectorServer");
                    Assert.Equal(new[] { "服务管理", "依赖配置", "清除图像" }, form.MainMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text));

                    // The node registers at the hub as an inspector and sends its load.
                    NodeClient node = null;
                    Assert.True(Pump(() => { lock (hub.NodeClients) node = hub.NodeClients.SingleOrDefault(); return node?.PerformanceInfo.TotalMemoryMBytes > 0; }, 10000));
                    Assert.Equal(NodeType.Inspector, node.NodeType);
                    Assert.Equal(app.Server.NodeName, node.NodeName);

                    // The inspection service answers at its config's Uri.
                    using (var client = new Client<IInspectorServer>())
                    {
                        Assert.True(client.Connect($"net.tcp://127.0.0.1:{inspectorPort}/InspectorServer").Success);
                        Assert.True(client.Proxy.GetBuildTime(out var buildTime).Success);
                        Assert.StartsWith("FlawInspector stand-in", buildTime);
                    }
                    form.Close();
                }
                Assert.True(Pump(() => app.ServiceManager.Container.Items.All(i => i.Status == ServiceState.Stopped), 10000));
            }
        }
    }

    public class MaterialLibTests
    {
        [Fact]
        public void A_material_folder_gives_its_cad_images_drills_and_the_cad_block_of_an_outbox()
        {
            var lib = NewDir("inspector-lib");
            MakeMaterial(lib, "M1", "Top", new[]
            {
                new DrillData { CenterX = 240, CenterY = 240, Radius = 8 },
                new DrillData { CenterX = 75, CenterY = 300, Radius = 5 },
            });
            var item = StartMaterialLib(lib);
            try
            {
                var materialLib = (IMaterialLib2)item.ServiceInstance;
                var result = materialLib.GetMaterialContext(new MaterialNameItem("M1", "Top", DateTime.Now));
                Assert.True(result.Success, result.Message);
                var material = result.Data;
                Assert.Equal("M1/Top", material.Id);
                Assert.Equal(Outbox, material.CadRawOutbox.ROI);
                Assert.Equal(new Size(600, 400), new Size(material.CadRaw.Width, material.CadRaw.Height));
                Assert.Equal(255, At(material.CadRaw, 210, 210));
                Assert.Equal(0, At(material.CadRaw, 150, 150));
                Assert.Equal(new Size(60, 40), new Size(material.CadThumbnail.Width, material.CadThumbnail.Height));
                Assert.Equal(2, material.DrillCount);
                Assert.Equal(240, material.DrillParam[1]);

                // A sample whose outbox lies 100 px right and 50 px down of the CAD's: its block
                // (300, 250, 100x80) is the CAD around (200, 200), grown by MaxOffset on each side.
                var paramSet = new ParamSet { MaxOffset = 10 };
                var sampleOutbox = new global::Utility.OutBox { ROI = new Rectangle(Outbox.X + 100, Outbox.Y + 50, Outbox.Width, Outbox.Height) };
                var block = new ImageServerBlock { GlobalX = 300, GlobalY = 250, Width = 100, Height = 80 };
                Assert.True(material.GetCadBlock(sampleOutbox, paramSet, block, out var cadBlock).Success);
                Assert.Equal(new Size(120, 100), cadBlock.CadBlockSize);
                Assert.Equal(0, At(cadBlock.CadBlock, 9, 9));      // CAD (199, 199)
                Assert.Equal(255, At(cadBlock.CadBlock, 10, 10));  // CAD (200, 200), the pad's corner
                Assert.Equal(255, At(cadBlock.CadMaskBlock, 60, 50));
                cadBlock.Dispose();

                var unknown = materialLib.GetMaterialContext(new MaterialNameItem("M2", "Top", DateTime.Now));
                Assert.False(unknown.Success);
                Assert.Null(unknown.Data);
            }
            finally
            {
                item.Stop();
            }
        }
    }
}
