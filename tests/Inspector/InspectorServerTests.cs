/*
 * Runs the built inspector program and tests its material library service in process. Each program
 * test starts a CentralServer hub on a free port and launches the program under mono from a folder
 * of symbolic links whose service set points at that hub and a second free port. It then waits
 * until the program's node has registered and sent its load. One test calls the inspection service
 * over WCF; the other closes the main window with the window manager's close message, using
 * xdotool and Xlib calls. The material test builds a material folder and reads back its CAD
 * images, drills and a CAD block.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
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
            // Free ports keep the hub and the inspection endpoint from clashing with anything
            // already listening.
            ushort inspectorPort = TestHost.FreePort(), hubPort = TestHost.FreePort();
            using (var hub = new CentralServer("127.0.0.1", hubPort, DefaultSerializer.Instance))
            {
                Assert.True(hub.Start());
                using (var program = Start(inspectorPort, hubPort, out var dir))
                {
                    try
                    {
                        // The program joins the hub's bus by itself; its node must register as an
                        // inspector named after this machine.
                        var node = WaitForNode(hub, program);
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
                            // No material M1/Top was created, so the export fails, and the
                            // relative AOI_DATA path in the message shows the library is the
                            // folder passed to ShippedServiceSet.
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
                        // Killed in finally so that a failed assertion does not leave the program
                        // running.
                        program.Kill();
                    }
                }
            }
        }

        // Closed as a user closes it, with the close button (the window manager sends
        // WM_DELETE_WINDOW), the program stops its services and ends.
        [Fact]
        public void Its_main_window_closed_as_a_user_closes_it_the_program_stops_its_services_and_ends_with_code_0()
        {
            ushort inspectorPort = TestHost.FreePort(), hubPort = TestHost.FreePort();
            using (var hub = new CentralServer("127.0.0.1", hubPort, DefaultSerializer.Instance))
            {
                Assert.True(hub.Start());
                using (var program = Start(inspectorPort, hubPort, out _))
                {
                    try
                    {
                        // Closed when all its services run: the node is on the bus, the inspection host open.
                        WaitForNode(hub, program);
                        using (var client = new Client<IInspectorServer>())
                            Assert.True(SpinWait.SpinUntil(() => client.Connect($"net.tcp://127.0.0.1:{inspectorPort}/InspectorServer").Success, 30000));
                        CloseWindow("分析运算节点");
                        Assert.True(program.WaitForExit(20000), "still running 20 s after its window was closed");
                        Assert.Equal(0, program.ExitCode);
                        // The hub's list is locked because the hub's own threads change it; an
                        // empty list means the node left the bus when the program stopped.
                        Assert.True(SpinWait.SpinUntil(() => { lock (hub.NodeClients) return hub.NodeClients.Count == 0; }, 10000), "the node is still at the hub");
                    }
                    finally
                    {
                        // Killed only if still running, since on the normal path the program has
                        // already ended.
                        if (!program.HasExited) program.Kill();
                    }
                }
            }
        }

        // A folder of links to the program's files, with the shipped service set copied.
        private static Process Start(ushort inspectorPort, ushort hubPort, out string dir)
        {
            dir = NewDir("inspector-app");
            // cp -rs rebuilds the build output's folders and links each file, and the trailing /.
            // copies the folder's contents rather than the folder itself.
            Run("cp", $"-rs \"{Path.Combine(ShippedSet, "bin", "Debug")}/.\" \"{dir}\"");
            // The linked Services and Data folders are removed so ShippedServiceSet writes real
            // copies, pointed at the test's ports and the AOI_DATA library, instead of writing
            // through links into the build output.
            Directory.Delete(Path.Combine(dir, "Services"), true);
            Directory.Delete(Path.Combine(dir, "Data"), true);
            ShippedServiceSet(dir, inspectorPort, hubPort, "AOI_DATA");
            var start = new ProcessStartInfo("mono", $"\"{Path.Combine(dir, "DaldeZo.InspectorServer.exe")}\"") { UseShellExecute = false };
            // MONO_IOMAP=all lets mono resolve paths written with Windows separators or a
            // different letter case.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["DESKTOP_SESSION"] = "KDE";
            // Started without a shell, so the returned Process is mono itself and Kill ends the
            // program.
            return Process.Start(start);
        }

        // The node registers at the hub as an inspector and sends its load.
        private static NodeClient WaitForNode(CentralServer hub, Process program)
        {
            // Polls for up to 60 s; SingleOrDefault fails if more than one node is at the hub, and
            // the memory check waits until the node has sent its performance info.
            NodeClient node = null;
            Assert.True(SpinWait.SpinUntil(() => { lock (hub.NodeClients) node = hub.NodeClients.SingleOrDefault(); return node?.PerformanceInfo.TotalMemoryMBytes > 0; }, 60000),
                program.HasExited ? $"exited with {program.ExitCode}" : node == null ? "no node at the hub" : "no performance notice");
            return node;
        }

        // What a window manager's close button does: WM_DELETE_WINDOW to the visible top-level
        // window of that title (there is no window manager on the test's display).
        private static void CloseWindow(string title)
        {
            // xdotool lists the ids of visible top-level windows with any name; a window is kept
            // only if getwindowname prints exactly the title plus a trailing newline, and more
            // than one match fails the search.
            string window = null;
            Assert.True(SpinWait.SpinUntil(() => (window = Xdotool("search --onlyvisible --maxdepth 1 --name .").Split('\n')
                .SingleOrDefault(w => w != "" && Xdotool("getwindowname " + w) == title + "\n")) != null, 10000), "no window " + title);
            // A null name opens the display named by the DISPLAY environment variable.
            var display = XOpenDisplay(IntPtr.Zero);
            // Format 32 means the data is a list of longs; the first long carries the
            // WM_DELETE_WINDOW atom, and the message type is WM_PROTOCOLS, the pair ICCCM uses for
            // close requests.
            var message = new XClientMessageEvent
            {
                type = 33, send_event = 1, window = (IntPtr)long.Parse(window), format = 32,
                message_type = XInternAtom(display, "WM_PROTOCOLS", false), data0 = XInternAtom(display, "WM_DELETE_WINDOW", false),
            };
            // With an empty event mask the event goes to the client that created the window, and
            // XSendEvent returns zero only if the event could not be converted for sending.
            Assert.NotEqual(0, XSendEvent(display, message.window, false, IntPtr.Zero, ref message));
            XCloseDisplay(display);
        }

        private static string Xdotool(string arguments)
        {
            // UTF-8 output keeps a non-ASCII window title comparable with the title passed in.
            using (var process = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false, RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8 }))
                return process.StandardOutput.ReadToEnd();
        }

        /// <summary>
        /// Mirrors Xlib's XClientMessageEvent fields up to the first data long, using IntPtr for C
        /// longs and pointers on 64-bit Linux; Size pads the struct to 192 bytes, leaving the rest
        /// of the data zero.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 192)]
        private struct XClientMessageEvent
        {
            public int type;
            public IntPtr serial;
            public int send_event;
            public IntPtr display, window, message_type;
            public int format;
            public IntPtr data0;
        }

        [DllImport("libX11")] private static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11")] private static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
        [DllImport("libX11")] private static extern int XSendEvent(IntPtr display, IntPtr window, bool propagate, IntPtr mask, ref XClientMessageEvent e);
        [DllImport("libX11")] private static extern int XCloseDisplay(IntPtr display);

        /// <summary>
        /// Runs a command to completion and fails the test on a nonzero exit code.
        /// </summary>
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
            // Started before the try, so Stop in finally runs only for a service that did start.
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
                // The thumbnail is one tenth of the 600 × 400 CAD in each direction.
                Assert.Equal(new Size(60, 40), new Size(material.CadThumbnail.Width, material.CadThumbnail.Height));
                Assert.Equal(2, material.DrillCount);
                Assert.Equal(240, material.DrillParam[1]);

                // A sample whose outbox lies 100 px right and 50 px down of the CAD's: its block
                // (300, 250, 100x80) is the CAD around (200, 200), grown by MaxOffset on each side.
                var paramSet = new ParamSet { MaxOffset = 10 };
                var sampleOutbox = new global::Utility.OutBox { ROI = new Rectangle(Outbox.X + 100, Outbox.Y + 50, Outbox.Width, Outbox.Height) };
                var block = new ImageServerBlock { GlobalX = 300, GlobalY = 250, Width = 100, Height = 80 };
                Assert.True(material.GetCadBlock(sampleOutbox, paramSet, block, out var cadBlock).Success);
                // 100 + 2 × 10 = 120 wide and 80 + 2 × 10 = 100 high, so the block's origin is CAD
                // (190, 190).
                Assert.Equal(new Size(120, 100), cadBlock.CadBlockSize);
                Assert.Equal(0, At(cadBlock.CadBlock, 9, 9));      // CAD (199, 199)
                Assert.Equal(255, At(cadBlock.CadBlock, 10, 10));  // CAD (200, 200), the pad's corner
                // (60, 50) is the middle of the 120 × 100 mask block.
                Assert.Equal(255, At(cadBlock.CadMaskBlock, 60, 50));
                cadBlock.Dispose();

                // An unknown material fails with no data instead of throwing.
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
