/*
 * Integration tests that run the inspector service against an in-process image server and material
 * library, and check its block results. The InspectedBoards fixture writes two identical sample
 * boards to the file camera and grabs them. It writes material PCB-1/Top, whose CAD is the board's
 * copper alone, then copies the shipped service set onto free ports and starts its MaterialLib and
 * InspectorServer services. xUnit builds that fixture once for InspectionTests and disposes it
 * after the last test. Each test connects WCF clients, damages or loads a board on the image
 * server, starts an inspection command, drains the block results with PopAll and clears the
 * inspector.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DaldeZo.Common.Dto;
using DaldeZo.Common.Material;
using DaldeZo.Core;
using DaldeZo.Core.ImageGrab;
using DaldeZo.Core.Inspector;
using DaldeZo.InspectorServer.Services.MaterialLib;
using DaldeZo.Network.WCF;
using SysaLix.Imaging.Files;
using SysaLix.Imaging.GDI;
using SysaLix.Service;
using Tests.ImageGrab;
using Tests.Network;
using Xunit;
using static Tests.Inspector.InspectorTestData;
using static Tests.Utility.TestImages;

namespace Tests.Inspector
{
    /// <summary>
    /// Two boards grabbed by 008 from the file camera and held by its image server, a material
    /// library holding the board's CAD, and the inspector's material library and inspection service
    /// of the shipped service set. The boards differ from the CAD in known places.
    /// </summary>
    public sealed class InspectedBoards : IDisposable
    {
        /// <summary>
        /// Built before the constructor body runs, so AddBoard can write into its Cameras folder
        /// before Start and Grab are called.
        /// </summary>
        internal readonly GrabServer Grab = new GrabServer(shippedImages: true);
        internal readonly ServiceManager Inspector;
        internal readonly string InspectorUri;
        /// <summary>
        /// A fresh temp folder given to every command as its result path; tests list it for saved
        /// images and debug zips.
        /// </summary>
        internal readonly string Results = NewDir("inspector-results");
        /// <summary>
        /// Ids of the two grabbed boards, taken in the order Grab returns them: the first serves
        /// most tests, the second the debug test.
        /// </summary>
        internal readonly string Board, DebugBoard;

        // Copper of the board: lines and an area running down the whole board, two lines across it
        // and two pads, one across row 2000 where the first stride ends, one in rows 4000-4060 (the
        // 60 rows of 008's grid overlap below the second stride), so edges run both ways in blocks
        // and overlaps. Their edges fall on even columns and rows of each tile, where the JPEG tiles
        // keep them sharp.
        public static bool BoardCopper(int x, int y) =>
            In(x, y, 60, 0, 30, 6000) || In(x, y, 150, 0, 30, 6000) || In(x, y, 341, 0, 40, 6000)
            || In(x, y, 500, 0, 30, 6000) || In(x, y, 580, 0, 30, 6000)
            || In(x, y, 0, 600, 640, 40) || In(x, y, 0, 3900, 640, 20) || In(x, y, 261, 1980, 60, 60) || In(x, y, 261, 4030, 60, 50);

        // What the sample shows on top of the CAD: residues at (270, 150) and (30, 5000), a
        // pinhole at (511, 3000); each in one block only, away from the blocks' overlaps.
        public static bool Residue(int x, int y) => In(x, y, 270, 150, 10, 10) || In(x, y, 30, 5000, 10, 10);
        /// <summary>
        /// AddBoard tests the pinhole after copper and residue, so its pixels get the background
        /// colour even where copper lies.
        /// </summary>
        public static bool Pinhole(int x, int y) => In(x, y, 511, 3000, 8, 8);

        /// <summary>
        /// Covers the whole grab image; the same rectangle goes into MaterialConfig.json, into
        /// LoadBoard and into every command.
        /// </summary>
        public static readonly Rectangle BoardOutbox = new Rectangle(0, 0, GrabServer.Width, GrabServer.Height);

        /// <summary>
        /// The boards must be on disk before Start and Grab(2), and the material must be written
        /// before the services start and read the library.
        /// </summary>
        public InspectedBoards()
        {
            // Both folders get the same image, so both boards differ from the CAD in the same
            // places.
            AddBoard("a");
            AddBoard("b");
            Grab.Start();
            var boards = Grab.Grab(2);
            Board = boards[0].Id;
            DebugBoard = boards[1].Id;

            // Lays out <lib>/PCB-1/Top as the service reads it; unlike MakeMaterial, Full.raw
            // stays uncompressed and no drill list is written.
            var lib = NewDir("inspector-lib");
            var dir = Directory.CreateDirectory(Path.Combine(lib, "PCB-1", "Top")).FullName;
            File.WriteAllText(Path.Combine(dir, "MaterialConfig.json"), Newtonsoft.Json.JsonConvert.SerializeObject(new MaterialConfigData { Outbox = BoardOutbox }));
            // The CAD is 255 on copper and 0 elsewhere, with no residue or pinhole, so the sample
            // differs from it only where those are.
            using (var cad = Gray(GrabServer.Width, GrabServer.Height, (x, y) => BoardCopper(x, y) ? (byte)255 : (byte)0))
            {
                cad.SaveLBTRawFile(Path.Combine(dir, "Full.raw"));
                // Each thumbnail pixel copies every tenth CAD pixel: thumbnail (6, 59) reads CAD
                // (60, 590).
                using (var thumb = Gray(64, 600, (x, y) => At(cad, x * 10, y * 10)))
                    thumb.SaveToBitmapFile(Path.Combine(dir, "Thumbnail.bmp"));
            }

            // The services run from their own temp folder, reached on a free port; the hub gets
            // another free port, and the material library is pointed at lib.
            var app = NewDir("inspector-app");
            var port = TestHost.FreePort();
            InspectorUri = $"net.tcp://127.0.0.1:{port}/InspectorServer";
            ShippedServiceSet(app, port, TestHost.FreePort(), lib);
            // The discoverer sees loaded assemblies only: the inspector server's is loaded here.
            var inspectorServer = typeof(IMaterialLib2).Assembly;
            // The data storage is app/Data/Services, the folder where ShippedServiceSet edited the
            // configs, so the services read the changed ports and library path.
            Inspector = new ServiceHostBuilder()
                .UseBuiltinDiscoverer(config => config.UseCustomFilter((assembly, _, _) => assembly == inspectorServer))
                .UseLocalMetaStorage(Path.Combine(app, "Services"))
                .UseLocalDataStorage(Path.Combine(app, "Data", "Services"))
                .Build();
            // Restore loads the copied service metadata; Single throws if an id is missing or
            // repeated.
            Assert.True(Inspector.Restore().Success);
            foreach (var id in new[] { "MaterialLib", "InspectorServer" })
            {
                var item = Inspector.Container.Items.Single(i => i.Id == id);
                Assert.True(item.Start().Success);
                // Each service must reach Running within 10 s; MaterialLib starts first.
                Assert.True(SpinWait.SpinUntil(() => item.Status == ServiceState.Running, 10000), id);
            }
        }

        /// <summary>
        /// Writes one board image into its own folder under Cameras: BGR (60, 120, 220) on copper
        /// or residue outside the pinhole, (30, 50, 30) elsewhere.
        /// </summary>
        private void AddBoard(string name)
        {
            var folder = Directory.CreateDirectory(Path.Combine(Grab.Cameras, name)).FullName;
            var raw = Path.Combine(folder, "Vulcan-CL Frame Grabber_0.raw");
            using (var board = Bgr(GrabServer.Width, GrabServer.Height, (x, y) =>
                (BoardCopper(x, y) || Residue(x, y)) && !Pinhole(x, y) ? ((byte)60, (byte)120, (byte)220) : ((byte)30, (byte)50, (byte)30)))
                board.SaveLBTRawFile(raw);
        }

        /// <summary>
        /// The caller owns the client and disposes it; a failed connect fails the test before the
        /// proxy is used.
        /// </summary>
        public IImageServer ImageServer(Client<IImageServer> client)
        {
            Assert.True(client.Connect(Grab.ImageServerUri).Success);
            return client.Proxy;
        }

        /// <summary>
        /// The material defaults to PCB-1 and always uses layer Top; the outbox is the whole board
        /// and results go to Results.
        /// </summary>
        public InspectionCommand Command(string board, ParamSet paramSet, string material = "PCB-1") =>
            InspectionCommand.Create(board, "1", Grab.ImageServerUri, new MaterialNameItem(material, "Top", DateTime.Now),
                paramSet, BoardOutbox, 0, Results);

        /// <summary>
        /// MaxOffset 10 matches the (10, 10) BlockInCAD the first test expects of every readable
        /// block.
        /// </summary>
        public static ParamSet Params(bool debug = false) => new ParamSet
        {
            MaxOffset = 10,
            PixelSize = 0.01f,
            EnableDebug = debug,
            PreCheckParams = new PerCheckParams { MinMatch = 0.5f, MergeRadius = 3, SameTypeIgnoreRadius = 3, CutCADConvexCornerSize = 0, CutCADConcaveCornerSize = 0 },
            InspectionParams = new InspectionParams(),
        };

        /// <summary>
        /// Stops the services before the grab server goes, then removes both boards' image folders.
        /// </summary>
        public void Dispose()
        {
            Inspector.StopAll();
            Grab.Dispose();
            foreach (var board in new[] { Board, DebugBoard })
                Directory.Delete(Path.Combine(Grab.Images, board), true);
        }
    }

    public class InspectionTests : IClassFixture<InspectedBoards>
    {
        private readonly InspectedBoards _boards;

        public InspectionTests(InspectedBoards boards) => _boards = boards;

        /// <summary>
        /// Polls PopResult until it reports finished, for up to 30 s, asserting that each pop
        /// succeeds. A pop may return no result while blocks are still running; each result is
        /// added and handed to onResult at once, so a caller can Confirm it inside the loop.
        /// </summary>
        private static List<BlockResult> PopAll(IInspectorServer inspector, Guid taskId, Action<BlockResult> onResult = null)
        {
            var results = new List<BlockResult>();
            Assert.True(SpinWait.SpinUntil(() =>
            {
                Assert.True(inspector.PopResult(taskId, out var result, out var finished).Success);
                if (result != null)
                {
                    results.Add(result);
                    onResult?.Invoke(result);
                }
                return finished;
            }, 30000));
            return results;
        }

        [Fact]
        public void A_board_of_the_image_server_is_inspected_block_by_block()
        {
            using var imageClient = new Client<IImageServer>();
            var imageServer = _boards.ImageServer(imageClient);
            // One tile is gone: its block comes back with an error and the task still ends.
            var tiles = Path.GetDirectoryName(Directory.GetFiles(_boards.Grab.Images, "2-0-2.*", SearchOption.AllDirectories).Single(f => f.Contains(_boards.Board)));
            File.Delete(Directory.GetFiles(tiles, "2-0-2.*").Single());
            // The shipped relative image folder: the paths handed out are full, so they open from any working folder.
            Assert.True(imageServer.LoadBoard(_boards.Board, InspectedBoards.BoardOutbox, 0, out _).Success);
            Assert.True(imageServer.PopGrid(_boards.Board, out var block, out _).Success);
            Assert.True(imageServer.GetThumbnailUncPath(_boards.Board, out var thumbnail).Success);
            Assert.True(Path.IsPathRooted(block.ImageFilePath) && File.Exists(block.ImageFilePath), block.ImageFilePath);
            Assert.True(Path.IsPathRooted(thumbnail) && File.Exists(thumbnail), thumbnail);
            // Loaded again after PopGrid took a block, so the inspection sees all 9 blocks.
            var loaded = imageServer.LoadBoard(_boards.Board, InspectedBoards.BoardOutbox, 0, out var total);
            Assert.True(loaded.Success, loaded.Message);
            Assert.Equal(9, total);

            using var client = new Client<IInspectorServer>();
            Assert.True(client.Connect(_boards.InspectorUri).Success);
            var inspector = client.Proxy;
            var command = _boards.Command(_boards.Board, InspectedBoards.Params());
            var started = inspector.StartInspect(command);
            Assert.True(started.Success, started.Message);

            InspectionInfo status = null;
            // Waits up to 120 s; on failure the message reports how many blocks were pulled and
            // processed.
            Assert.True(SpinWait.SpinUntil(() => inspector.GetTaskStatus(command.TaskId, out status).Success && status.BlocksProcessed == 9, 120000),
                $"{status?.BlockPulledCount} pulled, {status?.BlocksProcessed} processed");
            // The block without a tile is pulled and counted like the rest.
            Assert.Equal(9, status.BlockPulledCount);
            var results = PopAll(inspector, command.TaskId);
            Assert.True(inspector.GetTaskStatus(command.TaskId, out status).Success);
            Assert.Equal(9, status.ResultPopped);

            // Without debug, each of the 9 blocks comes back exactly once.
            Assert.Equal(9, results.Select(r => r.GetNewId()).Distinct().Count());
            var missing = results.Single(r => r.HasError);
            Assert.Equal(("2-0-2", "ImageFilePath Error"), (missing.GetNewId(), missing.ErrorMessage));
            Assert.All(results.Where(r => !r.HasError), r => Assert.Equal(new Point(10, 10), r.BlockInCAD));
            var flaws = results.Where(r => r.FlawList.Count > 0).ToDictionary(r => r.GetNewId(), r => r.FlawList.Single());
            // The ids agree with row-first naming, as blockData shows for 1-0-0 (row 1, column 0):
            // residue at y 150 lies in row 0, the pinhole at y 3000 in row 1, residue at y 5000 in
            // row 2.
            Assert.Equal(new[] { "0-0-1", "1-0-2", "2-0-0" }, flaws.Keys.OrderBy(k => k));
            // Expected positions are flaw centres: the 10×10 residue at (270, 150) centres at
            // (275, 155), the 8×8 pinhole at (511, 3000) at (515, 3004).
            Flaw(FlawType.残铜, 275, 155, flaws["0-0-1"]);
            Flaw(FlawType.线路针孔, 515, 3004, flaws["1-0-2"]);
            Flaw(FlawType.残铜, 35, 5005, flaws["2-0-0"]);
            // A flawed block leaves its sample and CAD images beside the results.
            Assert.Subset(Directory.GetFiles(_boards.Results).Select(Path.GetFileName).ToHashSet(), new HashSet<string> { "0-0-1.bic", "0-0-1.bmp.lz4" });

            // The CAD of a flaw's surroundings, cut from the material.
            var export = Path.Combine(_boards.Results, "export.bmp");
            // The 60×40 rectangle starts at column 331, so export columns 9 and 10 are board
            // columns 340 and 341, where the CAD must switch from 0 to 255.
            Assert.True(inspector.ExportFlawCadImage(new ExportFlawCadImageCommand
            {
                MaterialNameItem = command.MaterialNameItem, Rectangle = new Rectangle(331, 100, 60, 40), ExportFileName = export,
            }).Success);
            using (var cad = new Bitmap(export))
                Assert.Equal((new Size(60, 40), 0, 255), (cad.Size, (int)cad.GetPixel(9, 5).R, (int)cad.GetPixel(10, 5).R));

            // Clear drops the task, so its status can no longer be read.
            Assert.True(inspector.Clear().Success);
            Assert.False(inspector.GetTaskStatus(command.TaskId, out _).Success);
        }

        /// <summary>
        /// Checks the flaw type and that its global position lies within 2 pixels of the expected
        /// point on each axis.
        /// </summary>
        private static void Flaw(FlawType type, float x, float y, FlawItem flaw)
        {
            Assert.Equal(type, flaw.FlawType);
            Assert.True(Math.Abs(flaw.GlobalPos.X - x) <= 2 && Math.Abs(flaw.GlobalPos.Y - y) <= 2, flaw.GlobalPos.ToString());
        }

        [Fact]
        public void With_the_debug_flag_each_block_is_saved_and_results_are_sent_again_until_confirmed()
        {
            using var imageClient = new Client<IImageServer>();
            var imageServer = _boards.ImageServer(imageClient);
            // One tile cannot be read: its block ends with an error and its zip stays.
            var tile = Directory.GetFiles(_boards.Grab.Images, "1-0-0.*", SearchOption.AllDirectories).Single(f => f.Contains(_boards.DebugBoard));
            // Three bytes leave the tile in place but unreadable, unlike the deleted 2-0-2.
            File.WriteAllBytes(tile, new byte[] { 1, 2, 3 });
            // Another is gone: its block has no CAD block, and its debug save must not stop the task.
            File.Delete(Directory.GetFiles(Path.GetDirectoryName(tile), "2-0-2.*").Single());
            Assert.True(imageServer.LoadBoard(_boards.DebugBoard, InspectedBoards.BoardOutbox, 0, out _).Success);

            using var client = new Client<IInspectorServer>();
            Assert.True(client.Connect(_boards.InspectorUri).Success);
            var inspector = client.Proxy;
            var command = _boards.Command(_boards.DebugBoard, InspectedBoards.Params(debug: true));
            Assert.True(inspector.StartInspect(command).Success);

            // Every block but 0-0-0 is confirmed; 0-0-0 comes again at the end.
            int held = 0;
            // held counts arrivals of 0-0-0: the first is left unconfirmed, so it is sent again,
            // and the second is confirmed, which lets the task finish.
            var results = PopAll(inspector, command.TaskId, r => { if (r.GetNewId() != "0-0-0" || held++ > 0) Assert.True(inspector.Confirm(command.TaskId, r.GetNewId()).Success); });
            // 9 blocks plus the one resend of 0-0-0.
            Assert.Equal(10, results.Count);
            Assert.Equal(2, results.Count(r => r.GetNewId() == "0-0-0"));
            // The three-byte tile gives an error, though not the missing-file message that 2-0-2
            // gets.
            Assert.True(results.Single(r => r.GetNewId() == "1-0-0").HasError);
            Assert.Equal("ImageFilePath Error", results.Single(r => r.GetNewId() == "2-0-2").ErrorMessage);
            Assert.Equal(new[] { "0-0-1", "1-0-2", "2-0-0" }, results.Where(r => r.FlawList.Count > 0).Select(r => r.GetNewId()).OrderBy(k => k));

            var zips = Directory.GetFiles(_boards.Results, "*.zip").Select(Path.GetFileName).ToArray();
            // The unreadable block's zip stays, even though it was confirmed.
            Assert.Contains("1-0-0.zip", zips);
            // The confirmed block's zip is deleted after its result is queued.
            Assert.True(SpinWait.SpinUntil(() => !File.Exists(Path.Combine(_boards.Results, "0-0-0.zip")), 5000));
            using (var zip = ZipFile.OpenRead(Path.Combine(_boards.Results, "1-0-0.zip")))
            {
                // Ordinal sort makes the entry order independent of culture.
                Assert.Equal(new[] { "blockData.json", "cadBlock.bmp", "cadMaskBlock.bmp", "sampleMaskBlock.bmp" }, zip.Entries.Select(e => e.FullName).OrderBy(n => n, StringComparer.Ordinal));
                using var reader = new StreamReader(zip.GetEntry("blockData.json").Open());
                var data = Newtonsoft.Json.JsonConvert.DeserializeObject<BlockDumpData>(reader.ReadToEnd());
                // The dump records board, material as name/layer, and row 1, column 0 for block
                // 1-0-0.
                Assert.Equal((_boards.DebugBoard, "PCB-1/Top", 1, 0), (data.BoardSideId, data.MaterialFullName, data.RowIndex, data.ColIndex));
                Assert.True(data.ParamSet.EnableDebug);
            }
            Assert.True(inspector.Clear().Success);
        }

        [Fact]
        public void Flawed_blocks_whose_images_cannot_be_saved_come_back_marked_and_the_task_ends()
        {
            using var imageClient = new Client<IImageServer>();
            Assert.True(_boards.ImageServer(imageClient).LoadBoard(_boards.Board, InspectedBoards.BoardOutbox, 0, out _).Success);
            using var client = new Client<IInspectorServer>();
            Assert.True(client.Connect(_boards.InspectorUri).Success);
            var command = _boards.Command(_boards.Board, InspectedBoards.Params());
            // A subfolder never created, so saving a flawed block's images fails.
            command.ResultPath = Path.Combine(_boards.Results, "missing");
            Assert.True(client.Proxy.StartInspect(command).Success);

            var results = PopAll(client.Proxy, command.TaskId);
            // Only the three flawed blocks must carry the SaveResultError-> prefix; other blocks'
            // errors are not checked.
            Assert.Equal(new[] { "0-0-1", "1-0-2", "2-0-0" },
                results.Where(r => r.ErrorMessage?.StartsWith("SaveResultError->") == true).Select(r => r.GetNewId()).OrderBy(k => k));
            Assert.True(client.Proxy.Clear().Success);
        }

        [Fact]
        public void A_command_fails_for_an_unknown_material_or_without_an_image_server_and_a_cancelled_task_stops_asking()
        {
            using var client = new Client<IInspectorServer>();
            Assert.True(client.Connect(_boards.InspectorUri).Success);
            var inspector = client.Proxy;

            // An unknown material fails at once and leaves no task behind.
            var unknown = _boards.Command(_boards.Board, InspectedBoards.Params(), "PCB-2");
            Assert.False(inspector.StartInspect(unknown).Success);
            Assert.False(inspector.GetTaskStatus(unknown.TaskId, out _).Success);

            var noServer = _boards.Command(_boards.Board, InspectedBoards.Params());
            // A fresh free port has no listener, so the image server cannot be reached.
            noServer.ImageServerUri = $"net.tcp://127.0.0.1:{TestHost.FreePort()}/ImageServer";
            Assert.False(inspector.StartInspect(noServer).Success);

            // The image server has not loaded this board: its pops fail until the task is cancelled.
            using var imageClient = new Client<IImageServer>();
            // Unloads DebugBoard so that every block pop for it fails.
            _boards.ImageServer(imageClient).CancelLoadBoard(_boards.DebugBoard);
            var waiting = _boards.Command(_boards.DebugBoard, InspectedBoards.Params());
            // StartInspect blocks while its pops fail, so it runs on another task over a client of
            // its own.
            var start = Task.Run(() =>
            {
                using var other = new Client<IInspectorServer>();
                Assert.True(other.Connect(_boards.InspectorUri).Success);
                return other.Proxy.StartInspect(waiting);
            });
            // The task becomes visible before StartInspect returns.
            Assert.True(SpinWait.SpinUntil(() => inspector.GetTaskStatus(waiting.TaskId, out _).Success, 10000));
            // Still blocked after 1 s.
            Assert.False(start.Wait(1000));
            Assert.True(inspector.Cancel(waiting.TaskId).Success);
            // Cancel releases the blocked call within 5 s, and it still reports success.
            Assert.True(start.Wait(5000));
            Assert.True(start.Result.Success);
            Assert.True(inspector.GetTaskStatus(waiting.TaskId, out var status).Success);
            // No block was ever pulled.
            Assert.Equal(0, status.BlockPulledCount);
            Assert.True(inspector.Clear().Success);
        }
    }
}
