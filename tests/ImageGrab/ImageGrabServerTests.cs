using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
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
        public const int Width = 640, Height = 6000, StrideHeight = 2000;
        public static readonly string Shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "008_DaldeZoImageGrabServer");

        public readonly string Dir = Path.Combine(Path.GetTempPath(), "grab-" + Guid.NewGuid().ToString("N"));
        public readonly ushort ImagePort = TestHost.FreePort(), HubPort = TestHost.FreePort();
        public readonly ServiceManager Manager;
        public readonly ComponentManager Components;

        public string Cameras => Path.Combine(Dir, "FileCamera");
        public string Images => Path.Combine(Dir, "Images");
        public string ImageServerUri => $"net.tcp://127.0.0.1:{ImagePort}/ImageServer";

        public GrabServer(bool useBic = true)
        {
            CopyFolder(Path.Combine(Shipped, "Services"), Path.Combine(Dir, "Services"));
            CopyFolder(Path.Combine(Shipped, "Data"), Path.Combine(Dir, "Data"));
            Directory.CreateDirectory(Cameras);
            Edit("FileCamera0", "FileCameraConfig", c => c["FolderPath"] = Cameras);
            Edit("CameraArrayService", "CameraArrayConfig", c => c["ImageWidth"] = Width);
            Edit("ImageGrabService", "ImageGrabConfig", c =>
            {
                c["DataSavePath"] = Images;
                c["StrideHeight"] = StrideHeight;
                c["GridSchema"] = "Cols_3_Overlap__60__Width_5120";
                c["EncodingThreads"] = 2;
                c["UseBic"] = useBic;
            });
            Edit("BoardManagerService", "BoardManagerConfig", c => c["DataSavePath"] = Images);
            Edit("ImageServer", "ImageServerConfig", c => c["Uri"] = ImageServerUri);
            Edit("ImageGrabNode", "NodeConfig", c => c["Port"] = HubPort);
            Edit("VerticalAdjust", "VerticalAdjustConfig", c => c["ImageWidth"] = Width);

            Manager = new ServiceHostBuilder()
                .UseBuiltinDiscoverer(config => config.UseCustomFilter((assembly, _, _) =>
                    assembly == typeof(ImageGrabService).Assembly || assembly == typeof(PerformanceMonitorService).Assembly))
                .UseLocalMetaStorage(Path.Combine(Dir, "Services"))
                .UseLocalDataStorage(Path.Combine(Dir, "Data", "Services"))
                .Build();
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
            Assert.True(Manager.Restore().Success);
            Manager.AutoStart();
            Components.Init();
            foreach (var item in Manager.Container.Items)
                Assert.True(SpinWait.SpinUntil(() => item.Status == ServiceState.Running, 10000), $"{item.Name}: {item.Status}");
        }

        public T Component<T>(string name)
        {
            var result = Components.GetComponent<T>(name);
            Assert.True(result.Success, result.Message);
            return result.Data;
        }

        public T Service<T>(string id) => (T)(object)Manager.Container.Items.Single(i => i.Id == id).ServiceInstance;

        private void Edit(string id, string config, Action<JObject> edit)
        {
            var file = Path.Combine(Dir, "Data", "Services", id, config + ".json");
            var json = JObject.Parse(File.ReadAllText(file));
            edit(json);
            File.WriteAllText(file, json.ToString());
        }

        public static void CopyFolder(string from, string to)
        {
            foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(to, file.Substring(from.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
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
            var pixels = new byte[Width * 3 * Height];
            for (int y = 0, i = 0; y < Height; y++)
                for (int x = 0; x < Width; x++)
                {
                    var c = Expected(x, y);
                    pixels[i++] = c.B;
                    pixels[i++] = c.G;
                    pixels[i++] = c.R;
                }
            File.WriteAllBytes(raw, pixels);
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
            EventHandler<GrabEventData> onGrab = (_, e) => { if (e.GrabStatus == (int)GrabStatus.Finish) finished.Add(e); };
            EventHandler<IBoardSideGrabContext> onCreated = (_, e) => created?.Enqueue(e);
            grab.GrabEvent += onGrab;
            grab.GrabContextCreated += onCreated;
            try
            {
                var started = grab.StartGrab();
                Assert.True(started.Success, started.Message);
                var events = Enumerable.Range(0, boards).Select(_ =>
                {
                    Assert.True(finished.TryTake(out var e, 30000), "no board finished within 30 s");
                    return e;
                }).ToArray();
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
            using var stream = file.EndsWith(".bic") ? CryptoStreamHelper.OpenFile(file, CryptoTransform.Instance) : File.OpenRead(file);
            using var bitmap = new Bitmap(stream);
            return bitmap.GetPixel(x, y);
        }

        public static void Near(Color expected, Color actual)
        {
            Assert.True(Math.Abs(expected.R - actual.R) < 12 && Math.Abs(expected.G - actual.G) < 12 && Math.Abs(expected.B - actual.B) < 12,
                $"expected {expected}, got {actual}");
        }

        public void Dispose()
        {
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
        internal readonly GrabServer Server = new GrabServer();
        internal readonly CentralServer Hub;
        internal readonly ConcurrentQueue<(NodeClient Client, IMessage Message)> AtHub = new ConcurrentQueue<(NodeClient, IMessage)>();
        internal readonly GrabEventData[] Boards;

        public GrabbedBoards()
        {
            Hub = new CentralServer("127.0.0.1", Server.HubPort, DefaultSerializer.Instance);
            Hub.ClientMessage += (_, e) => AtHub.Enqueue((e.Client, e.Message));
            Assert.True(Hub.Start());
            Server.AddBoard("a");
            Server.AddBoard("b");
            Server.Start();
            var node = (IImageGrabNode)Server.Manager.Container.QueryService(typeof(IImageGrabNode))[0].ServiceInstance;
            Assert.True(SpinWait.SpinUntil(() => node.Connected, 10000));
            Boards = Server.Grab(2);
        }

        public void Dispose()
        {
            Server.Dispose();
            Hub.Stop();
        }
    }

    public class ImageGrabServerTests : IClassFixture<GrabbedBoards>
    {
        private readonly GrabbedBoards _boards;

        public ImageGrabServerTests(GrabbedBoards boards) => _boards = boards;

        [Fact]
        public void Started_as_a_user_starts_it_the_program_stops_at_the_licence_refusal()
        {
            var bin = Path.Combine(GrabServer.Shipped, "bin", "Debug");
            var start = new ProcessStartInfo("mono", "DaldeZo.ImageGrabServer.exe")
            {
                WorkingDirectory = bin, UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using var process = Process.Start(start);
            var error = process.StandardError.ReadToEndAsync();
            process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(60000));
            Assert.Equal(3, process.ExitCode);
            Assert.Contains("licence check refused", error.Result);
        }

        [Fact]
        public void File_camera_boards_become_folders_of_blocks_thumbnail_and_info()
        {
            using var server = new GrabServer(useBic: false);
            server.AddBoard("1");
            server.AddBoard("2");
            Directory.CreateDirectory(Path.Combine(server.Cameras, "0-empty"));
            server.Start();
            var created = new ConcurrentQueue<IBoardSideGrabContext>();
            var events = server.Grab(2, created);

            Assert.Equal(events.Select(e => e.Id).OrderBy(d => d), created.Select(c => c.Id).OrderBy(d => d));
            Assert.Equal(2, Directory.GetDirectories(server.Images).Length);
            foreach (var e in events)
            {
                var folder = Path.Combine(server.Images, e.Id);
                // 6000 lines in strips of 2000, three columns of 193 + 60 pixels.
                var blocks = Directory.GetFiles(folder, "*-*-*.jpg").Select(Path.GetFileName).OrderBy(d => d);
                Assert.Equal(from r in new[] { 0, 1, 2 } from c in new[] { 0, 1, 2 } select $"{r}-0-{c}.jpg", blocks);
                GrabServer.Near(GrabServer.Expected(193 + 100, 2000 + 1500), GrabServer.Pixel(Path.Combine(folder, "1-0-1.jpg"), 100, 1500));
                GrabServer.Near(GrabServer.Expected(50, 5900), GrabServer.Pixel(Path.Combine(folder, "thumbnail.jpg"), 5, 590));
                var info = JObject.Parse(File.ReadAllText(Path.Combine(folder, "info.json")));
                Assert.Equal(GrabServer.Height, (int)info["FullHeight"]);
                Assert.Equal(e.StartTime, (DateTime)info["StartTime"]);
            }
        }

        [Fact]
        public void Board_manager_lists_gives_thumbnails_finds_by_time_and_clears()
        {
            using var server = new GrabServer();
            server.Start();
            var manager = server.Component<IBoardManagerService>("BoardManagerService").ContextManager;
            Assert.Empty(manager.GetBoards());
            foreach (var dir in Directory.GetDirectories(_boards.Server.Images))
                GrabServer.CopyFolder(dir, Path.Combine(server.Images, Path.GetFileName(dir)));

            var boards = manager.GetBoards();
            Assert.Equal(_boards.Boards.Select(b => b.Id).OrderBy(d => d), boards.Select(b => b.Id).OrderBy(d => d));
            var first = _boards.Boards[0];
            Assert.EndsWith("thumbnail.bic", manager.GetThumbFilePath(first.Id));
            using (var thumb = manager.GetThumb(first.Id))
                Assert.Equal(new Size(GrabServer.Width / 10, GrabServer.Height / 10), new Size(thumb.Width, thumb.Height));
            Assert.Null(manager.GetThumb("0_2000-01-01 00_00_00.000"));

            Assert.True(manager.QueryBoardId(first.StartTime.AddMilliseconds(10), first.EndTime.AddMilliseconds(-10), out var id).Success);
            Assert.Equal(first.Id, id);
            Assert.False(manager.QueryBoardId(DateTime.Now.AddDays(1), DateTime.Now.AddDays(2), out _).Success);

            manager.DeleteAll();
            Assert.Empty(manager.GetBoards());
            Assert.Empty(Directory.GetDirectories(server.Images));
        }

        [Fact]
        public void Image_server_gives_thumbnail_and_every_block_of_a_loaded_board()
        {
            var board = _boards.Boards[1].Id;
            using var client = new Client<IImageServer>();
            Assert.True(client.Connect(_boards.Server.ImageServerUri).Success);
            var server = client.Proxy;

            Assert.True(server.GetThumbnail(board, out var jpeg).Success);
            using (var thumb = new Bitmap(new MemoryStream(jpeg)))
                Assert.Equal(new Size(GrabServer.Width / 10, GrabServer.Height / 10), thumb.Size);

            Assert.True(server.LoadBoard(board, new Rectangle(0, 0, GrabServer.Width, GrabServer.Height), 0, out var total).Success);
            Assert.Equal(9, total);
            Assert.True(server.GetStatus(board, out var statusTotal, out var queued).Success);
            Assert.Equal((9, 9), (statusTotal, queued));
            var popped = 0;
            while (true)
            {
                Assert.True(server.PopGrid(board, out var block, out var finished).Success);
                if (!block.HasContent)
                {
                    Assert.True(finished);
                    break;
                }
                popped++;
                Assert.EndsWith($"{block.Row}-{block.Camera}-{block.Col}.bic", block.ImageFilePath);
                GrabServer.Near(GrabServer.Expected(block.GlobalX + 120, block.GlobalY + 1000), GrabServer.Pixel(block.ImageFilePath, 120, 1000));
            }
            Assert.Equal(9, popped);

            // A small outbox turned by 45 degrees touches one block only.
            Assert.True(server.LoadBoard(board, new Rectangle(300, 2500, 40, 40), 45, out total).Success);
            Assert.Equal(1, total);
            Assert.True(server.PopGrid(board, out var only, out _).Success);
            Assert.Equal((1, 1), (only.Row, only.Col));
            Assert.True(server.CancelLoadBoard(board).Success);
            Assert.False(server.PopGrid(board, out _, out _).Success);

            Assert.True(server.QueryBoardId(_boards.Boards[1].StartTime, _boards.Boards[1].EndTime, out var id).Success);
            Assert.Equal(board, id);
            Assert.False(server.LoadBoard("0_2000-01-01 00_00_00.000", Rectangle.Empty, 0, out _).Success);
        }

        [Fact]
        public void Node_registers_on_the_bus_and_sends_performance_and_grab_notices()
        {
            NodeClient client;
            lock (_boards.Hub.NodeClients) client = _boards.Hub.NodeClients.Single();
            Assert.Equal(NodeType.ImageGrabFront, client.NodeType);
            Assert.Equal("取图服务器A", client.NodeName);
            Assert.True(SpinWait.SpinUntil(() => client.PerformanceInfo.TotalMemoryMBytes > 0, 5000));
            var notices = _boards.AtHub.Select(m => m.Message).OfType<Notice<GrabEventData>>().Select(n => n.Data).ToArray();
            Assert.Equal(_boards.Boards.Select(b => b.Id).OrderBy(d => d),
                notices.Where(n => n.GrabStatus == (int)GrabStatus.Finish).Select(n => n.Id).OrderBy(d => d));
            Assert.Contains(notices, n => n.GrabStatus == (int)GrabStatus.Scaning);
        }

        [Fact]
        public void Image_pool_rents_buffers_of_the_asked_size_and_takes_them_back()
        {
            var pool = (IImagePoolService)_boards.Server.Manager.Container.QueryService(typeof(IImagePoolService))[0].ServiceInstance;
            Assert.False(pool.TryGet(4096, 100, SysaLix.Imaging.PixelFormatInfo.BGR_8U, out _));
            Assert.False(pool.TryGet(100, 100, SysaLix.Imaging.PixelFormatInfo.Gray_8U, out _));
            // The pool holds two buffers and waits for a free one: each round gets both back.
            Assert.True(System.Threading.Tasks.Task.Run(() =>
            {
                for (var round = 0; round < 3; round++)
                {
                    Assert.True(pool.TryGet(1000, 800, SysaLix.Imaging.PixelFormatInfo.BGR_8U, out var a));
                    Assert.True(pool.TryGet(2048, 2048, SysaLix.Imaging.PixelFormatInfo.BGR_8U, out var b));
                    Assert.Equal(SysaLix.Imaging.PixelFormatInfo.BGR_8U, a.PixelFormat);
                    Assert.True(a.Width >= 1000 && a.Height >= 800);
                    a.Dispose();
                    b.Dispose();
                }
            }).Wait(10000));
        }
    }
}
