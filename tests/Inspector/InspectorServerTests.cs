using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using DaldeZo.Common.Dto;
using DaldeZo.Common.Material;
using DaldeZo.Core;
using DaldeZo.Core.Inspector;
using DaldeZo.Core.MessageBus.ServerSide;
using DaldeZo.InspectorServer.Services.MaterialLib;
using DaldeZo.Network;
using DaldeZo.Network.MessageBus;
using DaldeZo.Network.WCF;
using SysaLix.Imaging;
using SysaLix.Service;
using Tests.Network;
using Xunit;
using static Tests.Inspector.InspectorTestData;
using static Tests.Utility.TestImages;

namespace Tests.Inspector
{
    public class InspectorProgramTests
    {
        // The built program started as a user starts it, from a folder of links to its files with
        // the shipped service set copied and pointed at free ports and a hub of this test.
        [Fact]
        public void Started_as_a_user_starts_it_the_program_runs_its_shipped_services_the_node_on_the_bus_and_the_inspection_host()
        {
            var dir = NewDir("inspector-app");
            Run("cp", $"-rs \"{Path.Combine(ShippedSet, "bin", "Debug")}/.\" \"{dir}\"");
            Directory.Delete(Path.Combine(dir, "Services"), true);
            Directory.Delete(Path.Combine(dir, "Data"), true);
            ushort inspectorPort = TestHost.FreePort(), hubPort = TestHost.FreePort();
            ShippedServiceSet(dir, inspectorPort, hubPort, "AOI_DATA");
            using (var hub = new CentralServer("127.0.0.1", hubPort, DefaultSerializer.Instance))
            {
                Assert.True(hub.Start());
                var start = new ProcessStartInfo("mono", $"\"{Path.Combine(dir, "DaldeZo.InspectorServer.exe")}\"") { UseShellExecute = false };
                start.EnvironmentVariables["MONO_IOMAP"] = "all";
                start.EnvironmentVariables["DESKTOP_SESSION"] = "KDE";
                using (var program = Process.Start(start))
                {
                    try
                    {
                        // The node registers at the hub as an inspector and sends its load.
                        NodeClient node = null;
                        Assert.True(SpinWait.SpinUntil(() => { lock (hub.NodeClients) node = hub.NodeClients.SingleOrDefault(); return node?.PerformanceInfo.TotalMemoryMBytes > 0; }, 60000),
                            program.HasExited ? $"exited with {program.ExitCode}" : node == null ? "no node at the hub" : "no performance notice");
                        Assert.Equal(NodeType.Inspector, node.NodeType);
                        Assert.Equal(Environment.MachineName, node.NodeName);

                        // The inspection service answers at its config's Uri, its material library
                        // on the folder beside the program.
                        using (var client = new Client<IInspectorServer>())
                        {
                            // The node may be on the bus before the inspection service has opened its host.
                            Assert.True(SpinWait.SpinUntil(() => client.Connect($"net.tcp://127.0.0.1:{inspectorPort}/InspectorServer").Success, 30000));
                            Assert.True(client.Proxy.GetBuildTime(out var buildTime).Success);
                            Assert.StartsWith("FlawInspector stand-in", buildTime);
                            var export = client.Proxy.ExportFlawCadImage(new ExportFlawCadImageCommand
                            {
                                MaterialNameItem = new MaterialNameItem("M1", "Top", DateTime.Now), ExportFileName = Path.Combine(dir, "x.bmp"),
                            });
                            Assert.Equal(Path.Combine("AOI_DATA", "M1", "Top", "MaterialConfig.json") + " Not Found", export.Message);
                        }
                        Assert.False(program.HasExited);
                    }
                    finally
                    {
                        program.Kill();
                    }
                }
            }
        }

        private static void Run(string file, string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false }))
            {
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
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
