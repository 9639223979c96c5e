/*
 * Runs the image-grab server's services in-process against temporary folders. GrabServer copies
 * the shipped service metas and configs into a GUID folder, rewrites the configs (camera folder,
 * image width, strip height, save paths, ports) and optionally swaps the file camera for a
 * KapCamera0 item, then builds a ServiceManager and a ComponentManager over the copy; Start
 * restores, auto-starts and waits until every item runs. AddBoard writes raw boards whose colour
 * at each pixel Expected gives, so tiles, thumbnails and readouts can be checked with Near's
 * tolerance. GrabbedBoards is a class fixture that grabs two boards once while a message-bus hub
 * listens; most tests read its results, and the rest build servers of their own. The window tests
 * reach private fields and methods through reflection.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using DaldeZo.ImageGrabServer;
using DaldeZo.ImageGrabServer.Controls;
using DaldeZo.ImageGrabServer.Services.IKapLinearCamera;
using DaldeZo.ImageGrabServer.Services.VerticalAdjust;
using SysaLix.EasyCanvas;
using SysaLix.EasyCanvas.WindowsForms;
using SysaLix.Imaging;
using SysaLix.Imaging.Files;
using SysaLix.Imaging.GDI;
using SysaLix.Service.WindowsForms;
using System.IO;
using System.Linq;
using System.Threading;
using DaldeZo.Common;
using DaldeZo.Core.ImageGrab;
using DaldeZo.Core.MessageBus.ServerSide;
using DaldeZo.Core.Services;
using DaldeZo.Core.Services.PerformanceMonitor;
using DaldeZo.ImageGrabServer.Services;
using DaldeZo.ImageGrabServer.Services.ImageGrab;
using DaldeZo.Network;
using DaldeZo.Network.MessageBus;
using DaldeZo.Network.MessageBus.Messages;
using DaldeZo.Network.WCF;
using Newtonsoft.Json.Linq;
using SysaLix.Briterio;
using SysaLix.Briterio.Network;
using SysaLix.Service;
using SysaLix.Service.Storage;
using Tests.Network;
using Xunit;

namespace Tests.ImageGrab
{
    /// <summary>
    /// The image-grab server's services as ImageGrabServerApp creates them (its licence check ends
    /// the process, so they are created directly): the shipped default service set, restored into a
    /// folder of its own with the file camera, image folder and ports pointed there, the builtin
    /// discoverer and the ComponentManager with its four dependents.
    /// </summary>
    internal sealed class GrabServer : IDisposable
    {
        /// <summary>
        /// Width and Height are the size of every board AddBoard writes; StrideHeight 2000 cuts
        /// 6000 lines into three strips, which is why tile rows run from 0 to 2.
        /// </summary>
        public const int Width = 640, Height = 6000, StrideHeight = 2000;
        /// <summary>
        /// Three folders up from the test binaries; both the configs copied here and the executable
        /// started in the licence test come from this folder.
        /// </summary>
        public static readonly string Shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "008_DaldeZoImageGrabServer");

        public readonly string Dir = Path.Combine(Path.GetTempPath(), "grab-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Two ports from TestHost.FreePort, written into the ImageServer URI and the node's config
        /// below; GrabbedBoards starts its hub on HubPort.
        /// </summary>
        public readonly ushort ImagePort = TestHost.FreePort(), HubPort = TestHost.FreePort();
        public readonly ServiceManager Manager;
        public readonly ComponentManager Components;

        public string Cameras => Path.Combine(Dir, "FileCamera");
        public readonly string Images;
        public string ImageServerUri => $"net.tcp://127.0.0.1:{ImagePort}/ImageServer";

        /// <param name="shippedImages">keeps the shipped relative image folder, which 008 takes from its own folder</param>
        public GrabServer(bool useBic = true, bool kapCamera = false, bool shippedImages = false)
        {
            // With shippedImages the folder lies beside the test binaries and DataSavePath stays
            // as shipped, so the two must agree.
            Images = shippedImages ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images") : Path.Combine(Dir, "Images");
            // Only the copies are edited afterwards; the shipped folder is only read.
            CopyFolder(Path.Combine(Shipped, "Services"), Path.Combine(Dir, "Services"));
            CopyFolder(Path.Combine(Shipped, "Data"), Path.Combine(Dir, "Data"));
            Directory.CreateDirectory(Cameras);
            // Edit reads the copied config file, so the id and config name must match a file under
            // Data/Services or ReadAllText throws.
            Edit("FileCamera0", "FileCameraConfig", c => c["FolderPath"] = Cameras);
            Edit("CameraArrayService", "CameraArrayConfig", c => c["ImageWidth"] = Width);
            Edit("ImageGrabService", "ImageGrabConfig", c =>
            {
                if (!shippedImages) c["DataSavePath"] = Images;
                c["StrideHeight"] = StrideHeight;
                c["GridSchema"] = "Cols_3_Overlap__60__Width_5120";
                c["EncodingThreads"] = 2;
                // UseBic false gives .jpg tiles and thumbnails; the default true gives the .bic
                // files that the fixture's tests look for.
                c["UseBic"] = useBic;
            });
            if (!shippedImages) Edit("BoardManagerService", "BoardManagerConfig", c => c["DataSavePath"] = Images);
            Edit("ImageServer", "ImageServerConfig", c => c["Uri"] = ImageServerUri);
            // The node connects to this port, where GrabbedBoards starts its CentralServer.
            Edit("ImageGrabNode", "NodeConfig", c => c["Port"] = HubPort);
            Edit("VerticalAdjust", "VerticalAdjustConfig", c => c["ImageWidth"] = Width);
            if (kapCamera)
            {
                // The file camera's place taken by the IKap camera on the capture-board stand-in,
                // grabbing frames of the shipped 5000 lines (a second each, longer than the shipped 500 ms
                // timeout), each ended by the trigger-end signal.
                File.Delete(Path.Combine(Dir, "Services", "FileCamera0.meta"));
                // The new meta gives the item the id KapCamera0 that later tests look up, with no
                // dependencies.
                File.WriteAllText(Path.Combine(Dir, "Services", "KapCamera0.meta"),
                    "{\"Id\":\"KapCamera0\",\"ProviderId\":\"埃科线阵相机\",\"ProviderName\":\"埃科线阵相机\",\"Name\":\"埃科线阵相机0\",\"Remark\":\"\",\"StartType\":0,\"Dependencies\":[]}");
                Directory.CreateDirectory(Path.Combine(Dir, "Data", "Services", "KapCamera0"));
                // BoardIndex 0 as master; the wrong-index test overwrites this file with
                // BoardIndex 1 before restoring.
                File.WriteAllText(Path.Combine(Dir, "Data", "Services", "KapCamera0", "KapLinearCameraConfig.json"), "{\"BoardIndex\":0,\"IsMaster\":true}");
            }

            Manager = new ServiceHostBuilder()
                .UseBuiltinDiscoverer(config => config.UseCustomFilter((assembly, _, _) =>
                    assembly == typeof(ImageGrabService).Assembly || assembly == typeof(PerformanceMonitorService).Assembly))
                .UseLocalMetaStorage(Path.Combine(Dir, "Services"))
                .UseLocalDataStorage(Path.Combine(Dir, "Data", "Services"))
                .Build();
            // The ComponentManager keeps its state as .json files under Data/Storage. The four
            // dependents are registered by name and interface in the order FormDepConfig later
            // lists them.
            Components = new ComponentManager(Manager.Container, new JsonFileStorage(Path.Combine(Dir, "Data", "Storage"), ".json"));
            Components.AddDependent("ImageGrabService", typeof(IImageGrabService));
            Components.AddDependent("BoardManagerService", typeof(IBoardManagerService));
            Components.AddDependent("PerformanceMonitorService", typeof(IPerformanceMonitorService));
            Components.AddDependent("CameraArrayService", typeof(ICameraArrayService));
        }

        /// <summary>
        /// ImageGrabServerApp.Init: restore, auto-start, the components.
        /// </summary>
        public void Start()
        {
            // Restore must succeed, but AutoStart's result is not checked; the loop below asserts
            // that each item reaches Running within 10 s and names the item and its state when one
            // does not.
            Assert.True(Manager.Restore().Success);
            Manager.AutoStart();
            Components.Init();
            foreach (var item in Manager.Container.Items)
                Assert.True(SpinWait.SpinUntil(() => item.Status == ServiceState.Running, 10000), $"{item.Name}: {item.Status}");
        }

        public T Component<T>(string name)
        {
            var result = Components.GetComponent<T>(name);
            // A failed lookup stops the test with the manager's own message.
            Assert.True(result.Success, result.Message);
            return result.Data;
        }

        /// <summary>
        /// The cast through object lets any T compile; Single throws when no item, or more than
        /// one, has the id.
        /// </summary>
        public T Service<T>(string id) => (T)(object)Manager.Container.Items.Single(i => i.Id == id).ServiceInstance;

        private void Edit(string id, string config, Action<JObject> edit)
        {
            // Each service's config lives at Data/Services/<id>/<config>.json.
            var file = Path.Combine(Dir, "Data", "Services", id, config + ".json");
            var json = JObject.Parse(File.ReadAllText(file));
            edit(json);
            // Written back before Build, so the later Restore reads the edited JSON.
            File.WriteAllText(file, json.ToString());
        }

        public static void CopyFolder(string from, string to)
        {
            foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                // Substring(from.Length + 1) cuts the source folder and its separator off, leaving
                // the path relative to it; from is given here without a trailing separator.
                var target = Path.Combine(to, file.Substring(from.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                // File.Copy without overwrite throws if the target exists, so the destination must
                // not already hold these files.
                File.Copy(file, target);
            }
        }

        /// <summary>
        /// The colour of the test boards at (x, y): blue across, green down.
        /// </summary>
        public static Color Expected(int x, int y) => Color.FromArgb(128, y * 255 / (Height - 1), x * 255 / (Width - 1));

        /// <summary>
        /// One board as the frame grabber leaves it: a folder holding a BGR_8U LBT-RAW file.
        /// </summary>
        public void AddBoard(string name)
        {
            var folder = Path.Combine(Cameras, name);
            Directory.CreateDirectory(folder);
            var raw = Path.Combine(folder, "Vulcan-CL Frame Grabber_0.raw");
            // 640 × 3 × 6000 = 11,520,000 bytes: rows top to bottom, three bytes per pixel, no
            // padding.
            var pixels = new byte[Width * 3 * Height];
            for (int y = 0, i = 0; y < Height; y++)
                for (int x = 0; x < Width; x++)
                {
                    // At x = 320, y = 100: red 128, green 100·255/5999 = 4, blue 320·255/639 =
                    // 127; the vertical-adjust test reads this blue back.
                    var c = Expected(x, y);
                    // Bytes go B, G, R for each pixel, the BGR_8U order the .info file declares.
                    pixels[i++] = c.B;
                    pixels[i++] = c.G;
                    pixels[i++] = c.R;
                }
            File.WriteAllBytes(raw, pixels);
            // The .info file beside the raw file gives width, height and pixel format as
            // CRLF-separated lines.
            File.WriteAllText(raw + ".info", $"Width={Width}\r\nHeight={Height}\r\nPixelFormat=BGR_8U\r\n");
        }

        /// <summary>
        /// Starts the grab as ImageGrabServerApp.StartGrab does and waits for the boards' finished
        /// grab events.
        /// </summary>
        public GrabEventData[] Grab(int boards, ConcurrentQueue<IBoardSideGrabContext> created = null)
        {
            var grab = Component<IImageGrabService>("ImageGrabService");
            var finished = new BlockingCollection<GrabEventData>();
            // Only Finish events are counted; the BlockingCollection lets the test thread wait
            // while the events are raised on other threads.
            EventHandler<GrabEventData> onGrab = (_, e) => { if (e.GrabStatus == (int)GrabStatus.Finish) finished.Add(e); };
            // created may be null, and then the handler does nothing.
            EventHandler<IBoardSideGrabContext> onCreated = (_, e) => created?.Enqueue(e);
            grab.GrabEvent += onGrab;
            grab.GrabContextCreated += onCreated;
            try
            {
                var started = grab.StartGrab();
                Assert.True(started.Success, started.Message);
                // Each board gets up to 30 s; events come in finish order, not in the order the
                // boards were added.
                var events = Enumerable.Range(0, boards).Select(_ =>
                {
                    Assert.True(finished.TryTake(out var e, 30000), "no board finished within 30 s");
                    return e;
                }).ToArray();
                // StopGrab comes after every expected board has finished; the handlers are removed
                // in finally so that later grabs on the same service are not seen by this call.
                Assert.True(grab.StopGrab().Success);
                return events;
            }
            finally
            {
                grab.GrabEvent -= onGrab;
                grab.GrabContextCreated -= onCreated;
            }
        }

        public static Color Pixel(string file, int x, int y)
        {
            // .bic files are read through CryptoStreamHelper with CryptoTransform.Instance, other
            // files directly; the pixel is read while both stream and bitmap are still open.
            using var stream = file.EndsWith(".bic") ? CryptoStreamHelper.OpenFile(file, CryptoTransform.Instance) : File.OpenRead(file);
            using var bitmap = new Bitmap(stream);
            return bitmap.GetPixel(x, y);
        }

        public static void Near(Color expected, Color actual)
        {
            // A difference below 12 in every channel is accepted, which leaves room for JPEG loss
            // and scaling.
            Assert.True(Math.Abs(expected.R - actual.R) < 12 && Math.Abs(expected.G - actual.G) < 12 && Math.Abs(expected.B - actual.B) < 12,
                $"expected {expected}, got {actual}");
        }

        public void Dispose()
        {
            // Every item is stopped before the folder is deleted; an IOException from files still
            // held open is ignored and leaves the folder in place.
            foreach (var item in Manager.Container.Items)
                item.Stop();
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// Two boards grabbed from the file camera with the shipped settings (tiles as .bic), the message
    /// bus's hub listening to the node meanwhile.
    /// </summary>
    public sealed class GrabbedBoards : IDisposable
    {
        /// <summary>
        /// Created as a field, before the constructor body runs, so HubPort exists when the hub is
        /// created.
        /// </summary>
        internal readonly GrabServer Server = new GrabServer();
        internal readonly CentralServer Hub;
        /// <summary>
        /// ClientMessage is raised on the hub's receive thread, so the messages go into a
        /// concurrent queue that the notices test reads from the test thread.
        /// </summary>
        internal readonly ConcurrentQueue<(NodeClient Client, IMessage Message)> AtHub = new ConcurrentQueue<(NodeClient, IMessage)>();
        internal readonly GrabEventData[] Boards;

        public GrabbedBoards()
        {
            Hub = new CentralServer("127.0.0.1", Server.HubPort, DefaultSerializer.Instance);
            Hub.ClientMessage += (_, e) => AtHub.Enqueue((e.Client, e.Message));
            // The hub listens before Server.Start, so the node finds it when it starts.
            Assert.True(Hub.Start());
            Server.AddBoard("a");
            Server.AddBoard("b");
            Server.Start();
            var node = (IImageGrabNode)Server.Manager.Container.QueryService(typeof(IImageGrabNode))[0].ServiceInstance;
            // The grab waits until the node is connected, so its grab notices reach the hub.
            Assert.True(SpinWait.SpinUntil(() => node.Connected, 10000));
            Boards = Server.Grab(2);
        }

        public void Dispose()
        {
            Server.Dispose();
            Hub.Stop();
        }
    }

    // The screens among them: one window test at a time with the others (see CanvasLibraryTests).
    [Collection("Canvas windows")]
    public class ImageGrabServerTests : IClassFixture<GrabbedBoards>
    {
        private readonly GrabbedBoards _boards;

        public ImageGrabServerTests(GrabbedBoards boards) => _boards = boards;

        [Fact]
        public void Started_as_a_user_starts_it_the_program_stops_at_the_licence_refusal()
        {
            // The shipped executable is run under mono from its bin/Debug folder.
            var bin = Path.Combine(GrabServer.Shipped, "bin", "Debug");
            var start = new ProcessStartInfo("mono", "DaldeZo.ImageGrabServer.exe")
            {
                WorkingDirectory = bin, UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true
            };
            // MONO_IOMAP=all makes Mono match file paths regardless of case and separator.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using var process = Process.Start(start);
            // Standard error is read asynchronously while standard output is read to the end, so
            // neither pipe fills up and blocks the child process.
            var error = process.StandardError.ReadToEndAsync();
            process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(60000));
            // Exit code 3 together with the message on standard error is how the refusal shows.
            Assert.Equal(3, process.ExitCode);
            Assert.Contains("licence check refused", error.Result);
        }

        [Fact]
        public void File_camera_boards_become_folders_of_blocks_thumbnail_and_info()
        {
            using var server = new GrabServer(useBic: false);
            server.AddBoard("1");
            server.AddBoard("2");
            // An empty camera folder alongside the two boards: the grab still yields exactly two
            // events and two image folders.
            Directory.CreateDirectory(Path.Combine(server.Cameras, "0-empty"));
            server.Start();
            var created = new ConcurrentQueue<IBoardSideGrabContext>();
            var events = server.Grab(2, created);

            // Every finished board matches one context raised through GrabContextCreated.
            Assert.Equal(events.Select(e => e.Id).OrderBy(d => d), created.Select(c => c.Id).OrderBy(d => d));
            Assert.Equal(2, Directory.GetDirectories(server.Images).Length);
            foreach (var e in events)
            {
                var folder = Path.Combine(server.Images, e.Id);
                // 6000 lines in strips of 2000, three columns of 193 + 60 pixels.
                var blocks = Directory.GetFiles(folder, "*-*-*.jpg").Select(Path.GetFileName).OrderBy(d => d);
                // Tile names are row-camera-column: three strips by three columns, all from camera
                // 0.
                Assert.Equal(from r in new[] { 0, 1, 2 } from c in new[] { 0, 1, 2 } select $"{r}-0-{c}.jpg", blocks);
                // Tile 1-0-1 is strip 1 (from y = 2000) and column 1 (from x = 193), so its pixel
                // (100, 1500) is board (293, 3500): red 128, green 148, blue 116.
                GrabServer.Near(GrabServer.Expected(193 + 100, 2000 + 1500), GrabServer.Pixel(Path.Combine(folder, "1-0-1.jpg"), 100, 1500));
                // The thumbnail is a tenth of the board, so (5, 590) shows board (50, 5900).
                GrabServer.Near(GrabServer.Expected(50, 5900), GrabServer.Pixel(Path.Combine(folder, "thumbnail.jpg"), 5, 590));
                var info = JObject.Parse(File.ReadAllText(Path.Combine(folder, "info.json")));
                Assert.Equal(GrabServer.Height, (int)info["FullHeight"]);
                // info.json carries the full height and the same start time as the grab event.
                Assert.Equal(e.StartTime, (DateTime)info["StartTime"]);
            }

            // The camera folder gone: the file camera's replay fails, and the grab still stops.
            Directory.Delete(server.Cameras, true);
            var grab = server.Component<IImageGrabService>("ImageGrabService");
            Assert.True(grab.StartGrab().Success);
            // Half a second lets the replay start and fail before StopGrab is called.
            Thread.Sleep(500);
            Assert.True(grab.StopGrab().Success);
        }

        [Fact]
        public void Ikap_camera_frames_on_the_capture_board_stand_in_become_board_folders()
        {
            using var server = new GrabServer(useBic: false, kapCamera: true);
            server.Start();
            var events = server.Grab(2);
            foreach (var e in events)
            {
                var folder = Path.Combine(server.Images, e.Id);
                Assert.Equal((from r in new[] { 0, 1, 2 } from c in new[] { 0, 1, 2 } select $"{r}-0-{c}.jpg").Concat(new[] { "info.json", "thumbnail.jpg" }),
                    Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(d => d));
                // FullHeight is the 5000 lines of one frame, not the 6000 of the file boards.
                Assert.Equal(5000, (int)JObject.Parse(File.ReadAllText(Path.Combine(folder, "info.json")))["FullHeight"]);
                // The stand-in's pattern: channel c is (x + y + 16 frame + 64 c) modulo 256.
                var a = GrabServer.Pixel(Path.Combine(folder, "0-0-1.jpg"), 100, 200);
                var b = GrabServer.Pixel(Path.Combine(folder, "0-0-1.jpg"), 110, 200);
                // With the pattern, G is B + 64 and R is B + 128, both modulo 256; for a blue of
                // 10 the expected colour is (138, 74, 10).
                GrabServer.Near(Color.FromArgb((a.B + 128) & 255, (a.B + 64) & 255, a.B), a);
                // Ten pixels to the right adds 10 to each channel; 6 to 14 allows for JPEG loss,
                // and from a blue of 230 up the step could wrap past 255, so it is not checked.
                if (a.B < 230) Assert.InRange(b.B - a.B, 6, 14);
                // The frame's last row too.
                var last = GrabServer.Pixel(Path.Combine(folder, "2-0-1.jpg"), 100, 999);
                GrabServer.Near(Color.FromArgb((last.B + 128) & 255, (last.B + 64) & 255, last.B), last);
                // The start time must fall within the last minute, which shows it comes from the
                // clock at grab time.
                Assert.InRange(e.StartTime, DateTime.Now.AddMinutes(-1), DateTime.Now);
            }
            // A folder of its own for each board, named from the time of its first frame, and the board manager lists each.
            var manager = server.Component<IBoardManagerService>("BoardManagerService").ContextManager;
            // Both grabbed ids must be among the boards the board manager lists.
            Assert.Equal(2, manager.GetBoards().Select(d => d.Id).Intersect(events.Select(e => e.Id)).Count());
        }

        [Fact]
        public void Ikap_camera_on_a_wrong_board_index_makes_the_grab_fail_and_grabs_once_board_0_is_set()
        {
            using var server = new GrabServer(kapCamera: true);
            // BoardIndex 1 is written before Restore, and Start is done by hand below because
            // GrabServer.Start would assert that every item runs.
            File.WriteAllText(Path.Combine(server.Dir, "Data", "Services", "KapCamera0", "KapLinearCameraConfig.json"), "{\"BoardIndex\":1,\"IsMaster\":true}");
            Assert.True(server.Manager.Restore().Success);
            server.Manager.AutoStart();
            server.Components.Init();
            var camera = server.Manager.Container.Items.Single(i => i.Id == "KapCamera0");
            // The wait ends only when the camera is Stopped and every other item is Running.
            Assert.True(SpinWait.SpinUntil(() => server.Manager.Container.Items.All(i => i.Status == (i == camera ? ServiceState.Stopped : ServiceState.Running)), 10000));
            var failed = server.Component<IImageGrabService>("ImageGrabService").StartGrab();
            // StartGrab fails with exactly this message while the camera is not running.
            Assert.Equal((false, "服务未运行"), (failed.Success, failed.Message));
            // The camera panel's stop button on the camera that did not start.
            Assert.False(server.Service<KapLinearCameraService>("KapCamera0").Stop().Success);
            // What the main window's views read each second, before the camera's first grab.
            var monitor = (IBufferMonitor)server.Service<KapLinearCameraService>("KapCamera0");
            monitor.Update();
            // A camera that never started reports no buffers and an empty frame queue.
            Assert.Equal((0, 0), (monitor.Buffers.Length, monitor.FrameQueueLength));

            // The service manager: BoardIndex 0, the camera started again.
            server.Service<KapLinearCameraService>("KapCamera0").Config.BoardIndex = 0;
            Assert.True(camera.Start().Success);
            Assert.True(SpinWait.SpinUntil(() => camera.Status == ServiceState.Running, 10000));
            Assert.Single(server.Grab(1));
        }

        [Fact]
        public void Board_manager_lists_gives_thumbnails_finds_by_time_and_clears()
        {
            using var server = new GrabServer();
            server.Start();
            var manager = server.Component<IBoardManagerService>("BoardManagerService").ContextManager;
            // A fresh server's image folder is empty, so the list starts empty.
            Assert.Empty(manager.GetBoards());
            // The fixture's board folders are copied in; GetBoards then lists them without any
            // grab, so it reads them from the folder.
            foreach (var dir in Directory.GetDirectories(_boards.Server.Images))
                GrabServer.CopyFolder(dir, Path.Combine(server.Images, Path.GetFileName(dir)));

            var boards = manager.GetBoards();
            Assert.Equal(_boards.Boards.Select(b => b.Id).OrderBy(d => d), boards.Select(b => b.Id).OrderBy(d => d));
            var first = _boards.Boards[0];
            // The fixture grabs with .bic output, so its thumbnail is a .bic file.
            Assert.EndsWith("thumbnail.bic", manager.GetThumbFilePath(first.Id));
            using (var thumb = manager.GetThumb(first.Id))
                Assert.Equal(new Size(GrabServer.Width / 10, GrabServer.Height / 10), new Size(thumb.Width, thumb.Height));
            // An id with no folder yields null rather than an error.
            Assert.Null(manager.GetThumb("0_2000-01-01 00_00_00.000"));

            // The time range of the first board's event finds that board; a range starting
            // tomorrow finds none.
            Assert.True(manager.QueryBoardId(first.StartTime, first.EndTime, out var id).Success);
            Assert.Equal(first.Id, id);
            Assert.False(manager.QueryBoardId(DateTime.Now.AddDays(1), DateTime.Now.AddDays(2), out _).Success);

            // DeleteAll removes the board folders on disk as well as from the list.
            manager.DeleteAll();
            Assert.Empty(manager.GetBoards());
            Assert.Empty(Directory.GetDirectories(server.Images));
        }

        [Fact]
        public void Image_server_gives_thumbnail_and_every_block_of_a_loaded_board()
        {
            var board = _boards.Boards[1].Id;
            using var client = new Client<IImageServer>();
            // Connects over net.tcp to the fixture server's ImageServer URI.
            Assert.True(client.Connect(_boards.Server.ImageServerUri).Success);
            var server = client.Proxy;

            Assert.True(server.GetThumbnail(board, out var jpeg).Success);
            using (var thumb = new Bitmap(new MemoryStream(jpeg)))
                Assert.Equal(new Size(GrabServer.Width / 10, GrabServer.Height / 10), thumb.Size);

            // The whole board at angle 0 covers all nine blocks, and GetStatus reports all nine
            // queued at once.
            Assert.True(server.LoadBoard(board, new Rectangle(0, 0, GrabServer.Width, GrabServer.Height), 0, out var total).Success);
            Assert.Equal(9, total);
            Assert.True(server.GetStatus(board, out var statusTotal, out var queued).Success);
            Assert.Equal((9, 9), (statusTotal, queued));
            var popped = 0;
            while (true)
            {
                // Blocks are popped until one without content comes back, which must come with
                // finished set.
                Assert.True(server.PopGrid(board, out var block, out var finished).Success);
                if (!block.HasContent)
                {
                    Assert.True(finished);
                    break;
                }
                popped++;
                Assert.EndsWith($"{block.Row}-{block.Camera}-{block.Col}.bic", block.ImageFilePath);
                // Pixel (120, 1000) of each block is checked against Expected at the block's
                // global offset plus that point.
                GrabServer.Near(GrabServer.Expected(block.GlobalX + 120, block.GlobalY + 1000), GrabServer.Pixel(block.ImageFilePath, 120, 1000));
            }
            Assert.Equal(9, popped);

            // A small outbox turned by 45 degrees touches one block only.
            Assert.True(server.LoadBoard(board, new Rectangle(300, 2500, 40, 40), 45, out total).Success);
            Assert.Equal(1, total);
            Assert.True(server.PopGrid(board, out var only, out _).Success);
            Assert.Equal((1, 1), (only.Row, only.Col));
            Assert.True(server.CancelLoadBoard(board).Success);
            // After CancelLoadBoard the board has nothing to pop, so PopGrid fails.
            Assert.False(server.PopGrid(board, out _, out _).Success);

            Assert.True(server.QueryBoardId(_boards.Boards[1].StartTime, _boards.Boards[1].EndTime, out var id).Success);
            Assert.Equal(board, id);
            // An unknown id is refused.
            Assert.False(server.LoadBoard("0_2000-01-01 00_00_00.000", Rectangle.Empty, 0, out _).Success);
        }

        [Fact]
        public void Node_registers_on_the_bus_and_sends_performance_and_grab_notices()
        {
            NodeClient client;
            // NodeClients is read under its lock, since the hub's threads may change it.
            lock (_boards.Hub.NodeClients) client = _boards.Hub.NodeClients.Single();
            Assert.Equal(NodeType.ImageGrabFront, client.NodeType);
            Assert.Equal("取图服务器A", client.NodeName);
            // Performance info reaches the hub on its own, without any request from the test.
            Assert.True(SpinWait.SpinUntil(() => client.PerformanceInfo.TotalMemoryMBytes > 0, 5000));
            // The notices reach the hub on its own receive thread.
            GrabEventData[] notices = null;
            // The SpinUntil result is not asserted; notices keeps the last snapshot taken inside
            // the lambda, and the assertions below report what arrived.
            SpinWait.SpinUntil(() => (notices = _boards.AtHub.Select(m => m.Message).OfType<Notice<GrabEventData>>().Select(n => n.Data).ToArray())
                .Count(n => n.GrabStatus == (int)GrabStatus.Finish) >= _boards.Boards.Length, 5000);
            Assert.Equal(_boards.Boards.Select(b => b.Id).OrderBy(d => d),
                notices.Where(n => n.GrabStatus == (int)GrabStatus.Finish).Select(n => n.Id).OrderBy(d => d));
            // Besides the finish notices, at least one notice with Scaning status must have
            // arrived.
            Assert.Contains(notices, n => n.GrabStatus == (int)GrabStatus.Scaning);
        }

        [Fact]
        public void Image_pool_rents_buffers_of_the_asked_size_and_takes_them_back()
        {
            var pool = (IImagePoolService)_boards.Server.Manager.Container.QueryService(typeof(IImagePoolService))[0].ServiceInstance;
            // A width of 4096 and the Gray_8U format are both refused.
            Assert.False(pool.TryGet(4096, 100, SysaLix.Imaging.PixelFormatInfo.BGR_8U, out _));
            Assert.False(pool.TryGet(100, 100, SysaLix.Imaging.PixelFormatInfo.Gray_8U, out _));
            // The pool holds two buffers and waits for a free one: each round gets both back.
            Assert.True(System.Threading.Tasks.Task.Run(() =>
            {
                for (var round = 0; round < 3; round++)
                {
                    // Two rents in each round, both disposed before the next; if disposing did not
                    // return them, the second round's rents would wait.
                    Assert.True(pool.TryGet(1000, 800, SysaLix.Imaging.PixelFormatInfo.BGR_8U, out var a));
                    Assert.True(pool.TryGet(2048, 2048, SysaLix.Imaging.PixelFormatInfo.BGR_8U, out var b));
                    Assert.Equal(SysaLix.Imaging.PixelFormatInfo.BGR_8U, a.PixelFormat);
                    Assert.True(a.Width >= 1000 && a.Height >= 800);
                    a.Dispose();
                    b.Dispose();
                }
            }).Wait(10000));
        }

        private static T Field<T>(object form, string name) =>
            (T)form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);

        /// <summary>
        /// Controls.Find searches the children recursively; Single requires exactly one match.
        /// </summary>
        private static T Find<T>(Control form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

        private static void WaitFor(Func<bool> done, int timeout = 5000)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < timeout)
            {
                // Pumping messages lets the form's events run on the test thread; after the
                // timeout the condition is checked once more and asserted.
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.True(done());
        }

        /// <summary>
        /// Saves through the viewer's save button, answering its file dialog with the path.
        /// </summary>
        private static void SaveAs(Form viewer, string path)
        {
            var save = Field<ToolStripButton>(viewer, "保存SToolStripButton");
            // A WinForms Timer ticks on the UI thread while the modal file dialog's own loop runs,
            // so it can fill the dialog in: it collects every control of each modal form, sets the
            // first editable combo box to the path and clicks the dialog's accept button.
            using var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (_, _) =>
            {
                foreach (var dialog in Application.OpenForms.Cast<Form>().Where(d => d.Modal).ToArray())
                {
                    var controls = new List<Control>();
                    void Collect(Control c)
                    {
                        controls.Add(c);
                        foreach (Control child in c.Controls) Collect(child);
                    }
                    Collect(dialog);
                    controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                    dialog.AcceptButton.PerformClick();
                }
            };
            timer.Start();
            save.PerformClick();
            // Done when the save button is enabled again and the file exists, within 20 s.
            WaitFor(() => save.Enabled && File.Exists(path), 20000);
        }

        [Fact]
        public void Board_side_viewer_shows_a_grabbed_board_reads_out_pixels_and_saves_it()
        {
            var manager = _boards.Server.Component<IBoardManagerService>("BoardManagerService").ContextManager;
            var board = manager.GetBoards().First();
            // What BoardSideImageViewer(app, board) does with app.BoardManager; the app itself stands
            // behind the licence check.
            using var viewer = new BoardSideImageViewer();
            var thumb = manager.GetThumb(board.Id);
            var type = typeof(BoardSideImageViewer);
            void Set(string name, object value) => type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(viewer, value);
            Set("_filePath", manager.GetThumbFilePath(board.Id));
            Set("_bitmapData", thumb);
            Set("_fullRect", thumb.GetRectangle());
            Set("_size", thumb.GetRectangle().Size);
            Set("_isKnownFormat", thumb.PixelFormat.IsKnownFormat());
            Field<SysaLix.EasyCanvas.Overlays.ImageDisplay>(viewer, "_imageDisplay").DisplayRange = thumb.GetRectangle();
            viewer.Show();
            Application.DoEvents();
            // The full size shown is the 64 × 600 thumbnail.
            Assert.Equal("64x600", Field<ToolStripStatusLabel>(viewer, "labelFull").Text);

            Field<ToolStripButton>(viewer, "toolStripButton2").PerformClick();
            // The second button sets the scale to 1; after the first one the scale lies between
            // 0.5 and 1.5.
            Assert.Equal(1f, Field<SysaLix.EasyCanvas.Canvas>(viewer, "_canvas").ViewPort.Scale);
            Field<ToolStripButton>(viewer, "toolStripButton1").PerformClick();
            var canvas = Field<SysaLix.EasyCanvas.Canvas>(viewer, "_canvas");
            Assert.InRange(canvas.ViewPort.Scale, 0.5f, 1.5f);

            // The pixel under the mouse: thumbnail (30, 300) is board (300, 3000).
            var at = canvas.ViewPort.ToViewPoint(new PointF(30.5f, 300.5f));
            var panel = Field<CanvasPanel>(viewer, "canvasPanel1");
            // OnMouseMove is protected, so it is invoked through reflection with the view point of
            // thumbnail (30.5, 300.5); the status label then shows "[x,y]", which is parsed after
            // trimming the brackets.
            typeof(Control).GetMethod("OnMouseMove", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(panel, new object[] { new MouseEventArgs(MouseButtons.None, 0, (int)at.X, (int)at.Y, 0) });
            var xy = Field<ToolStripStatusLabel>(viewer, "toolStripStatusLabel12").Text.Trim('[', ']').Split(',').Select(int.Parse).ToArray();
            // One pixel either way is allowed for rounding of the mapped point.
            Assert.InRange(xy[0], 29, 31);
            Assert.InRange(xy[1], 299, 301);
            Assert.Equal(thumb.GetPixel<BGR_8U>(xy[0], xy[1]).ToString(), Field<ToolStripStatusLabel>(viewer, "lbPixelValue").Text);
            using (var shown = thumb.AsBitmap())
                GrabServer.Near(GrabServer.Expected(300, 3000), shown.GetPixel(30, 300));

            var dir = Path.Combine(_boards.Server.Dir, "saved");
            Directory.CreateDirectory(dir);
            // The file extension picks the format; both files are loaded back and compared with
            // the thumbnail pixel by pixel.
            SaveAs(viewer, Path.Combine(dir, "board.bmp"));
            SaveAs(viewer, Path.Combine(dir, "board.raw"));
            using (var bmp = FileHelper.LoadBitmapFile(Path.Combine(dir, "board.bmp"), true))
                Assert.Equal(thumb.GetPixel<BGR_8U>(30, 300).ToString(), bmp.GetPixel<BGR_8U>(30, 300).ToString());
            using (var raw = FileHelper.LoadLBTRawFile(Path.Combine(dir, "board.raw")))
                Assert.Equal(thumb.GetPixel<BGR_8U>(5, 500).ToString(), raw.GetPixel<BGR_8U>(5, 500).ToString());
            viewer.Close();
        }

        [Fact]
        public void Board_side_viewer_loads_a_thumb_wider_than_the_canvas_holds_as_its_reduced_preview()
        {
            // 16400 pixels is wider than the 16384 the preview below is limited to.
            using var thumb = new BitmapData(16400, 4, PixelFormatInfo.BGR_8U, true);
            using var viewer = new BoardSideImageViewer();
            void Set(string name, object value) => typeof(BoardSideImageViewer).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(viewer, value);
            Set("_bitmapData", thumb);
            Set("_fullRect", thumb.GetRectangle());
            Set("_size", thumb.GetRectangle().Size);
            var display = Field<SysaLix.EasyCanvas.Overlays.ImageDisplay>(viewer, "_imageDisplay");
            display.DisplayRange = thumb.GetRectangle();
            viewer.Show();
            Application.DoEvents();

            // The preview is scaled by 16384 / 16400, so 4 lines become 3.996, shown as 3, and the
            // ratio is about 99.90 %.
            Assert.Equal($"预览 16384x3 ({16384f / 16400:P2})", Field<ToolStripStatusLabel>(viewer, "labelView").Text);
            Assert.Equal(16384, Field<SharpDX.Direct2D1.Bitmap>(display, "_image2D").PixelSize.Width);
            viewer.Close();
        }

        [Fact]
        public void Buffer_viewer_shows_a_cameras_buffer_fill()
        {
            // The fixture's first linear camera; its first buffer holds the grabbed lines.
            var camera = (IBufferMonitor)_boards.Server.Manager.Container.QueryService(typeof(ILinearCamera))[0].ServiceInstance;
            using var form = new Form();
            var viewer = new UC_FrameBufferViewer(camera.Buffers[0]);
            form.Controls.Add(viewer);
            form.Show();
            camera.Update();
            viewer.UpdateValue();
            var bar = Field<LabelProgressBar>(viewer, "labelProgressBar1");
            // The bar shows 6000 of 6000, with its text ending in the same pair and black text.
            Assert.Equal((6000, 6000), (bar.Value, bar.MaxValue));
            Assert.EndsWith("[6000/6000]", bar.Text);
            Assert.Equal(Color.Black, bar.ForeColor);
        }

        [Fact]
        public void Service_manager_and_dependency_config_show_this_programs_services()
        {
            var server = _boards.Server;
            using (var form = new FormServiceManager(server.Manager))
            {
                form.Show();
                Application.DoEvents();
                // One row for each of the nine services of this program's set.
                Assert.Equal(9, Find<DataGridView>(form, "dgvServices").Rows.Count);
                form.Close();
            }
            using (var form = new FormDepConfig(server.Components, server.Manager.Container))
            {
                form.Show();
                Application.DoEvents();
                var rows = Find<DataGridView>(form, "dgvDependents").Rows.Cast<DataGridViewRow>().Select(r => r.Cells["colSelected"].Value).ToArray();
                // The four dependents appear in the order AddDependent registered them.
                Assert.Equal(new object[] { "图像采集服务", "板卡管理服务", "性能监视器", "相机阵列服务" }, rows);
                form.Close();
            }
        }

        [Fact]
        public void Vertical_adjust_panel_shows_each_cameras_latest_frame()
        {
            // The file camera replays its boards once, a second apart: frames for a few seconds.
            using var server = new GrabServer();
            foreach (var name in new[] { "a", "b", "c", "d" }) server.AddBoard(name);
            server.Start();
            var service = server.Service<VerticalAdjustService>("VerticalAdjust");
            using var form = new FormVerticalAdjust(service);
            form.Show();
            var tools = form.Controls.OfType<ToolStrip>().Single();
            // The first tool item is clicked before waiting for frames, the second before closing.
            tools.Items[0].PerformClick();
            var views = Field<PictureBox[]>(form, "_views");
            // One view for each camera, and this set has one camera.
            Assert.Single(views);
            WaitFor(() => views[0].Image != null, 15000);
            var frame = (Bitmap)views[0].Image;
            Assert.Equal(GrabServer.Width, frame.Width);
            // Row 100 at x = 320 has a blue of 127 from Expected; 120 to 135 allows for decoding.
            Assert.InRange(frame.GetPixel(320, 100).B, 120, 135);
            tools.Items[1].PerformClick();
            form.Close();
        }

        [Fact]
        public void Camera_panel_stops_the_ikap_camera()
        {
            using var server = new GrabServer(kapCamera: true);
            server.Start();
            var camera = server.Service<KapLinearCameraService>("KapCamera0");
            // The camera is started directly with 64 × 1000 frames and four buffers; one frame
            // within 2 s shows it is grabbing.
            Assert.True(camera.Start(new Configuration { Width = 64, Height = 1000, BufferCount = 4, IntegrationTriggerFrequency = 5000 }).Success);
            Assert.True(camera.FetchFrame(out var frame, 2000).Success);
            frame.Dispose();
            using (var form = new FormCamera(camera.ContainerItem.ServiceContext, camera))
            {
                form.Show();
                Find<Button>(form, "button1").PerformClick();
                form.Close();
            }
            // Frames queued before the stop drain; then none come.
            while (camera.FetchFrame(out frame, 300).Success) frame.Dispose();
            Assert.False(camera.FetchFrame(out _, 1000).Success);
            // A fetch that would wait for ever returns: the grab is stopped.
            var waiting = System.Threading.Tasks.Task.Run(() => camera.FetchFrame(out _, -1));
            Assert.True(waiting.Wait(5000));
            Assert.False(waiting.Result.Success);
        }
    }
}
