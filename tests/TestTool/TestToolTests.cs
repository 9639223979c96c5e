/*
 * Drives the test tool's Windows Forms screens on the test thread, against files generated in a
 * fresh temp folder, then checks what the forms hold. Each test runs its body through OnUiThread,
 * which installs a WinForms synchronization context and a timer that closes and records message
 * boxes. Pump and Await spin the message loop so that timers, async continuations and modal
 * dialogs make progress, and WhenShown answers a dialog from inside its own modal loop. Board and
 * MakeMaterial build a material library and board photos for classification. MakeBlock builds a
 * saved block zip shared by the reinspection and threshold tests, and ReviewerTestData supplies
 * the lot for the VRS viewer test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DaldeZo.Common.Dto;
using DaldeZo.Common.Material;
using DaldeZo.Core;
using DaldeZo.Core.Inspector;
using Newtonsoft.Json;
using SysaLix.Briterio.Utility;
using SysaLix.EasyCanvas.Objects;
using SysaLix.Imaging;
using SysaLix.Imaging.Files;
using SysaLix.Imaging.GDI;
using DaldeZo.Common.Protocols.C2S;
using DaldeZo.InspectorServer.Services.InspectorServer;
using DaldeZo.Reviewer.Core;
using DaldeZo.Reviewer.Services.MaterialLib;
using DaldeZo.Reviewer.Services.VrsOutput;
using System.IO.Compression;
using TestTool;
using Tests.Reviewer;
using Utility;
using InspectorBlockContext = DaldeZo.InspectorServer.Services.InspectorServer.BlockContext;
using BlockContext = TestTool.BlockContext;
using Xunit;
using static Tests.Utility.TestImages;
using Point = System.Drawing.Point;

namespace Tests.TestTool
{
    /// <summary>
    /// The test tool (025) as an engineer uses it: its main window over a material library and
    /// board images made here, a block saved as the inspector server saves it, the threshold
    /// designer and the VRS viewer.
    /// </summary>
    [Collection("Canvas windows")]
    public class TestToolTests : IDisposable
    {
        /// <summary>
        /// Unique per class instance; xUnit builds a new instance for each test, so each test gets
        /// its own folder, which Dispose deletes recursively.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "testtool-" + Guid.NewGuid().ToString("N"));

        public TestToolTests() => Directory.CreateDirectory(_dir);

        public void Dispose() => Directory.Delete(_dir, true);

        /// <summary>
        /// Runs the body with the Windows Forms synchronization context, as on the program's UI
        /// thread; message boxes that come up are closed and their text kept.
        /// </summary>
        private static void OnUiThread(Action<List<string>> body)
        {
            // The previous context is saved and restored in finally, so later code on this thread
            // is not left with a WinForms context.
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            var alerts = new List<string>();
            // A WinForms timer ticks only while messages are pumped, in Pump, in DoEvents or in a
            // message box's own modal loop. So a box is closed from inside its loop, and the call
            // that showed it returns.
            using var closer = new System.Windows.Forms.Timer { Interval = 50 };
            closer.Tick += (_, _) =>
            {
                // Message boxes are matched by type name; the matches are copied to a list first
                // because closing a form can change OpenForms.
                foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name.Contains("MessageBox")).ToList())
                {
                    // Each alert keeps the text of every child control plus the caption; tests end
                    // with Assert.Empty(alerts) to show that no box appeared.
                    alerts.Add(string.Join(" ", box.Controls.Cast<Control>().Select(c => c.Text).Append(box.Text)));
                    box.Close();
                }
            };
            closer.Start();
            try
            {
                body(alerts);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }
        }

        /// <summary>
        /// Waits by pumping. Each round checks done, fails the test once the given seconds (60 by
        /// default) have passed, runs DoEvents so timers and posted continuations execute, then
        /// sleeps 10 ms instead of spinning.
        /// </summary>
        private static void Pump(Func<bool> done, int seconds = 60)
        {
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// The task's continuations are posted to this thread's WinForms context, so they only run
        /// while the loop is pumped, not under a blocking wait. Once IsCompleted is true, Result
        /// returns at once, or throws if the task faulted.
        /// </summary>
        private static T Await<T>(Task<T> task)
        {
            Pump(() => task.IsCompleted);
            return task.Result;
        }

        /// <summary>
        /// Answers the next modal window that comes up (a dialog the screen opens) with the action.
        /// </summary>
        private static System.Windows.Forms.Timer WhenShown(Func<Form, bool> which, Action<Form> answer)
        {
            // Polls every 100 ms. The timer disposes itself before answering, so only the first
            // matching dialog is answered, and the answer runs inside that dialog's ShowDialog
            // loop. Callers set it up before the call that opens the dialog.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (_, _) =>
            {
                var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible && which(f));
                if (dialog == null) return;
                timer.Dispose();
                answer(dialog);
            };
            timer.Start();
            return timer;
        }

        /// <summary>
        /// Reads a private instance field by its exact name; with a wrong name GetField returns
        /// null and the call throws.
        /// </summary>
        private static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);

        [Fact]
        public void StartsTheMainWindowWithAnalyticsOnTheStandIn()
        {
            // Trace output is captured so the test can check the analytics event that Main
            // records.
            var trace = new StringWriter();
            var listener = new TextWriterTraceListener(trace);
            Trace.Listeners.Add(listener);
            // Program.Main adds its error handler to Application.ThreadException; it is taken off
            // again afterwards.
            var handlers = typeof(Application).GetFields(BindingFlags.Static | BindingFlags.NonPublic)
                .First(f => f.FieldType == typeof(ThreadExceptionEventHandler));
            // The handler list is saved before Main runs and restored in finally, so the handler
            // Main adds to Application.ThreadException does not remain for later tests.
            var before = handlers.GetValue(null);
            string title = null;
            // Main blocks in its message loop, so this timer records the title and closes the main
            // window once it is visible. Closing it ends Main's loop and lets Invoke return.
            using var closer = new System.Windows.Forms.Timer { Interval = 50 };
            closer.Tick += (_, _) =>
            {
                var main = Application.OpenForms.OfType<FormMain>().FirstOrDefault(f => f.Visible);
                if (main == null) return;
                closer.Stop();
                title = main.Text;
                main.Close();
            };
            try
            {
                closer.Start();
                // Main is non-public, so it is looked up by reflection on the tool's assembly.
                typeof(FormMain).Assembly.GetType("TestTool.Program")
                    .GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
                Assert.Equal("算法测试工具", title);
                // The listener is flushed before the StringWriter is read, so buffered output is
                // included.
                listener.Flush();
                Assert.Contains("AppCenter stand-in: event Application.Run", trace.ToString());
            }
            finally
            {
                handlers.SetValue(null, before);
                Trace.Listeners.Remove(listener);
            }
        }

        // ---- material classification ----------------------------------------------------------

        // A 180x120 board at (30, 30) of a 240x180 thumbnail (gray 152), with two drill holes and
        // a dark label field at (130, 105) with the text in white; the layers differ in the holes
        // and the text.
        private static Bitmap Board(int[] holes, string label, bool colour)
        {
            // Worked layout: the board fill covers x 30..209 and y 30..149. Each (x, y) pair in
            // holes becomes a 14 x 14 black square, and the label field covers x 110..204, y
            // 105..142, with text starting at (113, 112).
            var bitmap = new Bitmap(240, 180, PixelFormat.Format24bppRgb);
            using (var g = Graphics.FromImage(bitmap))
            {
                // colour selects a brown board with pinkish text for the photos; the library
                // thumbnail uses gray 152 with white text, so photos and thumbnails differ in
                // colour but not in shape.
                var board = colour ? Color.FromArgb(150, 90, 60) : Color.FromArgb(152, 152, 152);
                g.Clear(Color.Black);
                using (var brush = new SolidBrush(board)) g.FillRectangle(brush, 30, 30, 180, 120);
                for (int i = 0; i < holes.Length; i += 2) g.FillRectangle(Brushes.Black, holes[i], holes[i + 1], 14, 14);
                g.FillRectangle(Brushes.Black, 110, 105, 95, 38);
                // Single-bit grid-fit rendering draws text without anti-aliasing, so every text
                // pixel has exactly the brush colour.
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
                using var font = new Font(FontFamily.GenericSansSerif, 17, FontStyle.Bold, GraphicsUnit.Pixel);
                g.DrawString(label, font, colour ? new SolidBrush(Color.FromArgb(250, 230, 230)) : Brushes.White, 113, 112);
            }

            return bitmap;
        }

        private void MakeMaterial(string lot, string material, int[] holes, string label, bool withOutbox)
        {
            var folder = Path.Combine(_dir, "MaterialLib", lot, material);
            Directory.CreateDirectory(folder);
            // The thumbnail is the gray board: drawn in BGR, converted to 8-bit gray and saved as
            // Thumbnail.bmp beside the config.
            using (var board = Board(holes, label, false))
            using (var bgr = board.CloneData(true))
            using (var gray = bgr.Convert(PixelFormatInfo.Gray_8U))
                gray.SaveToBitmapFile(Path.Combine(folder, "Thumbnail.bmp"));
            // The tool names a layer MaterialName/LayerName, here lot/material, such as K7/P35.
            // The label ROI is the thumbnail's label field at ten times scale, (110, 105, 95, 38)
            // becoming (1100, 1050, 950, 380); the outbox is the board rectangle (30, 30, 180,
            // 120) times ten.
            var config = new MaterialConfigData
            {
                MaterialName = lot,
                LayerName = material,
                UseBoardSide = true,
                MaterialNoArea = new RoiArea { ROI = new RectangleF(1100, 1050, 950, 380) },
                // Without an outbox the tool measures it on the thumbnail.
                Outbox = withOutbox ? new Rectangle(300, 300, 1800, 1200) : Rectangle.Empty,
            };
            config.SaveToJsonFile(Path.Combine(folder, "MaterialConfig.json"));
        }

        [Fact]
        public void ClassifiesBoardImagesAgainstTheMaterialLibrary()
        {
            // Each array lists (x, y) pairs: A has holes at (50, 50) and (60, 120), B at (100, 60)
            // and (60, 110).
            int[] holesA = { 50, 50, 60, 120 }, holesB = { 100, 60, 60, 110 };
            MakeMaterial("K7", "P35", holesA, "K7 P35", true);
            // Q48 is saved without an outbox, so its classification depends on the outbox the tool
            // measures on the thumbnail.
            MakeMaterial("K7", "Q48", holesB, "K7 Q48", false);
            var images = Path.Combine(_dir, "images");
            Directory.CreateDirectory(images);
            using (var a = Board(holesA, "K7 P35", true)) a.Save(Path.Combine(images, "a.bmp"), ImageFormat.Bmp);
            using (var b = Board(holesB, "K7 Q48", true)) b.Save(Path.Combine(images, "b.bmp"), ImageFormat.Bmp);
            // c.bmp holds only a brown 60 x 140 bar at (90, 20), shaped like neither board, and
            // must match no material.
            using (var none = new Bitmap(240, 180, PixelFormat.Format24bppRgb))
            {
                using (var g = Graphics.FromImage(none)) g.FillRectangle(new SolidBrush(Color.FromArgb(150, 90, 60)), 90, 20, 60, 140);
                none.Save(Path.Combine(images, "c.bmp"), ImageFormat.Bmp);
            }

            var cwd = Environment.CurrentDirectory;
            // The current directory is process-wide; it is pointed at _dir, where MaterialLib was
            // written, so relative paths resolve there, and it is restored in finally.
            Environment.CurrentDirectory = _dir;
            try
            {
                OnUiThread(alerts =>
                {
                    using (var form = new FormMain())
                    {
                        form.Show();
                        form.LoadMaterials();
                        // Loading runs in the background; the ?. tolerates LoadProgress not being
                        // set yet.
                        Pump(() => form.LoadProgress?.IsCompleted == true);
                        Assert.Equal(new[] { "K7/P35", "K7/Q48" }, form.MaterialManager.MaterialLib.GetLoadedLayers());

                        form.OpenImageFolder(images);
                        // Images are listed in file name order.
                        Assert.Equal(new[] { "a.bmp", "b.bmp", "c.bmp" }, form.DetectionTasks.Select(d => d.FileName));
                        form.DetectImages(true);
                        var (a, b, c) = (form.DetectionTasks[0], form.DetectionTasks[1], form.DetectionTasks[2]);
                        Assert.Equal("K7/P35", a.MaterialFullName);
                        // Each photo must match its own layer at above 0.9 despite the colour
                        // difference from the gray thumbnail.
                        Assert.True(a.MatchRate > 0.9f, $"match {a.MatchRate}");
                        Assert.Equal("K7/Q48", b.MaterialFullName);
                        Assert.True(b.MatchRate > 0.9f, $"match {b.MatchRate}");
                        // The label text was read and holds the lot and the material.
                        Assert.Equal("Yes", a.OcrText);
                        Assert.Equal("Yes", b.OcrText);
                        Assert.Contains("K7 Q48", b.ResultValue.BoardMatchResult[0].LabelText);
                        // c matches nothing: it has no material name and shows its own status
                        // text.
                        Assert.Null(c.MaterialFullName);
                        Assert.Equal("未匹配资料", c.StatusText);
                    }

                    // The results are cached beside the images and come back with them.
                    Assert.True(File.Exists(Path.Combine(images, "a.json")));
                    // A new form reading the same folder shows the cached results and the finished
                    // status, without DetectImages being called.
                    using (var form = new FormMain())
                    {
                        form.Show();
                        form.OpenImageFolder(images);
                        Assert.Equal("K7/P35", form.DetectionTasks[0].MaterialFullName);
                        Assert.Equal("K7/Q48", form.DetectionTasks[1].MaterialFullName);
                        Assert.Equal("完成", form.DetectionTasks[1].StatusText);
                    }

                    Assert.Empty(alerts);
                });
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
        }
        // ---- block inspection -------------------------------------------------------------------

        private static bool Copper(int x, int y) =>
            In(x, y, 40, 20, 30, 120) || In(x, y, 70, 70, 100, 15) || In(x, y, 120, 100, 30, 30);

        /// <summary>
        /// A block as the inspector server saves it (its debug zip): the sample
        /// block (30, 30, 120x100) seen 3 px right of and 2 px above its place, with residue at
        /// (50, 80) and a pinhole at (98, 80); its CAD block reaches 10 px round it. Two points
        /// were checked by hand: the residue and (10, 10), where there is no flaw.
        /// </summary>
        private string MakeBlock()
        {
            var file = Path.Combine(_dir, "block.zip");
            // CAD pixel (x, y) is board (x + 20, y + 20). The CAD block starts 10 px before the
            // sample block at (30, 30), and its 140 x 120 size is 120 x 100 plus 10 px on each
            // side.
            using var cad = Gray(140, 120, (x, y) => Copper(x + 20, y + 20) ? (byte)255 : (byte)0);
            using var cadMask = Gray(140, 120, (x, y) => 255);
            // Sample pixel (x, y) shows board (x + 33, y + 28), which puts the sample at (13, 8)
            // in the CAD block. Copper has red 220 and the base red 70, the CopperValue and
            // BoardValue below. A 6 x 6 residue and a 4 x 4 pinhole are drawn in.
            using var sample = Bgr(120, 100, (x, y) =>
                (Copper(x + 33, y + 28) || In(x, y, 50, 80, 6, 6)) && !In(x, y, 98, 80, 4, 4)
                    ? ((byte)60, (byte)120, (byte)220) : ((byte)30, (byte)50, (byte)70));
            // MaxOffset 10 equals the CAD block's margin.
            var paramSet = new ParamSet
            {
                PreCheckParams = new PerCheckParams { MaxOffset = 10, MinMatch = 0.5f, MergeRadius = 3, SameTypeIgnoreRadius = 3 },
                InspectionParams = new InspectionParams(),
                CheckAreaPoints = new List<Point[]>(),
                IgnoreRadius = 3,
                PixelSize = 10,
                // Red channel, copper from 150 up.
                ThreshParam = new ThreshParam { ColorChannel = ColorChannel.R, BoardValue = 70, CopperValue = 220, Thresh1 = 150, Thresh2 = 150, ThreshRatio1 = 0.53f, ThreshRatio2 = 1 },
            };
            // Saved by the inspector server's own block context, as it keeps a block's debug zip.
            var block = new InspectorBlockContext(Guid.NewGuid(), new ImageServerBlock { GlobalX = 30, GlobalY = 30, Width = 120, Height = 100 },
                paramSet, new OutBox { ROI = new Rectangle(0, 0, 2000, 1500) }, CancellationToken.None)
            {
                SampleDib = sample,
                CadBlockData = new CadBlockData(cad, cadMask, null, PointF.Empty, 0),
            };
            // SaveToFile must succeed before the hand-checked points are added to the same
            // archive.
            Assert.True(block.SaveToFile(file, "S1", "7", "K7/P35").Success);
            // The engineer adds the points checked by hand.
            using (var zip = ZipFile.Open(file, ZipArchiveMode.Update))
                zip.AddTextEntry("handCheckAreaPoints.json", JsonConvert.SerializeObject(new[]
                {
                    new FlawItem { FlawType = FlawType.残铜, SamplePos = new PointF(52, 84) },
                    new FlawItem { FlawType = FlawType.开路, SamplePos = new PointF(10, 10) },
                }));
            return file;
        }

        [Fact]
        public void ReinspectsASavedBlockAndComparesItWithTheHandCheckedPoints()
        {
            var file = MakeBlock();
            OnUiThread(alerts =>
            {
                using var form = new FormMain();
                form.Show();
                Assert.True(form.OpenBlock(file));
                // InspectAsync is awaited by pumping; the flaw list fills afterwards, so the next
                // line pumps again until it has items.
                Assert.True(Await(form.InspectAsync()).Success);
                Pump(() => form.BlockViewModel.FlawItems.Count > 0);
                // Both flaws are found, the pinhole and the residue, compared after sorting by
                // enum value.
                Assert.Equal(new[] { FlawType.线路针孔, FlawType.残铜 }, form.BlockViewModel.FlawItems.Select(d => d.FlawType).OrderBy(d => d).ToArray());
                Assert.Equal(1, form.FlawSummary.GetCount(FlawType.残铜));
                Assert.Equal(1, form.FlawSummary.GetCount(FlawCategory.线路));
                Assert.Contains("残铜 1", form.SummaryText);
                // Every flaw is listed until a type is chosen.
                Assert.Equal(2, Field<DataGridView>(form, "_gridFlaws").Rows.Count);
                // The canvas's first layer carries one marker per listed flaw.
                Assert.Equal(2, form.BlockCanvas.Layers[0].Objects.OfType<BlockFlawObject>().Count());

                // The type filter narrows the list and the markers; the counts stay.
                form.SetFlawTypeFilter(FlawType.残铜);
                var residue = Assert.Single(form.BlockViewModel.DisplayFlawItems);
                // The residue's position is the centre of its 6 x 6 square at (50, 80), that is
                // (53, 83); its value 36 equals 6 x 6 pixels.
                Assert.Equal(new PointF(53, 83), residue.SamplePos);
                Assert.Equal(36f, residue.FlawValue);
                var marker = Assert.Single(form.BlockCanvas.Layers[0].Objects.OfType<BlockFlawObject>());
                Assert.Equal(new PointF(53, 83), marker.Center);
                // Filtering changes only what is shown; the summary still counts the pinhole.
                Assert.Equal(1, form.FlawSummary.GetCount(FlawType.线路针孔));
                // FlawType.Unkown clears the filter, and both flaws show again.
                form.SetFlawTypeFilter(FlawType.Unkown);
                Assert.Equal(2, form.BlockViewModel.DisplayFlawItems.Count);

                // One hand-checked point was found, one was lost, and the pinhole is new.
                form.CompareHandCheckPoints();
                // The comparison finishes in the background; pumping goes on until the task
                // reports its done status.
                Pump(() => form.InspectTask.StatusText == "完成");
                // Rate 0.5: of the two hand-checked points, the residue mark at (52, 84) lies by
                // the flaw at (53, 83) and is found, while (10, 10) has no flaw.
                Assert.Equal(0.5f, form.InspectTask.MatchRate);
                Assert.Equal("1", form.InspectTask.MaterialFullName);
                Assert.Equal("1", form.InspectTask.OcrText);
                Assert.Equal(new PointF(10, 10), Assert.Single(form.InspectTask.LossCheckAreaPoints).SamplePos);
                Assert.Equal(FlawType.线路针孔, Assert.Single(form.InspectTask.NewCheckAreaPoints).Type);
                // The lost point is drawn as a cross at its own position on the block canvas.
                Assert.Equal(new PointF(10, 10), Assert.Single(form.BlockCanvas.Layers[0].Objects.OfType<CrossPointObject>()).Location);

                // Two marks on the residue find its one flaw once; an ignored mark is not counted.
                using (var zip = ZipFile.Open(file, ZipArchiveMode.Update))
                {
                    // The old entry is deleted first, since a zip archive in update mode would
                    // otherwise keep two entries with that name.
                    zip.GetEntry("handCheckAreaPoints.json").Delete();
                    zip.AddTextEntry("handCheckAreaPoints.json", JsonConvert.SerializeObject(new[]
                    {
                        new FlawItem { FlawType = FlawType.残铜, SamplePos = new PointF(52, 84) },
                        new FlawItem { FlawType = FlawType.残铜, SamplePos = new PointF(56, 86) },
                        new FlawItem { FlawType = FlawType.开路, SamplePos = new PointF(10, 10), IsIgnored = true },
                    }));
                }
                form.CompareHandCheckPoints();
                Pump(() => form.InspectTask.StatusText == "完成");
                Assert.Equal(0.5f, form.InspectTask.MatchRate);
                Assert.Equal("1", form.InspectTask.OcrText);
            });
        }
        // ---- threshold designer and VRS viewer ----------------------------------------------------

        [Fact]
        public void DesignsTheThresholdsOfTheLoadedBlock()
        {
            var file = MakeBlock();
            OnUiThread(alerts =>
            {
                using var form = new FormMain();
                form.Show();
                Assert.True(form.OpenBlock(file));

                // "设置" takes the mask threshold as background threshold, "获取" reads board and
                // copper from the picture, "确定" keeps them in the block's parameter set.
                WhenShown(d => d is FormThresh, d =>
                {
                    // Runs inside the designer's modal loop, so these clicks take effect before
                    // ShowThreshDesigner returns.
                    Field<TrackBar>(d, "trackBarMaskThresh").Value = 50;
                    Field<Button>(d, "button4").PerformClick();
                    Field<Button>(d, "button2").PerformClick();
                    Field<Button>(d, "button1").PerformClick();
                });
                // Blocks in the dialog until the WhenShown timer set above closes it.
                form.ShowThreshDesigner();
                var kept = form.BlockData.ParamSet.ThreshParam;
                Assert.Equal(50, kept.MaskThresh);
                Assert.Equal(50, kept.BlackValue);
                Assert.Equal(70, kept.BoardValue);
                Assert.Equal(220, kept.CopperValue);
                // Thresh1 lies at ThreshRatio1 between board and copper: (220 - 70) * 0.53 + 70 is
                // about 149.5, truncated to 149.
                Assert.Equal((int)((220 - 70) * 0.53f + 70), kept.Thresh1);
                // The inspection reruns with them (over the images of the run before).
                Assert.True(Await(form.InspectAsync()).Success);
                Assert.True(Await(form.InspectAsync()).Success);
                // With the designed thresholds, both flaws are still found.
                Assert.Equal(2, form.BlockViewModel.FlawItems.Count);

                // Another channel shows its own threshold image: copper is bright in red only.
                // "取消" leaves the parameter set as it was.
                int inRed = 0, inBlue = 0;
                WhenShown(d => d is FormThresh, d =>
                {
                    var designer = Field<ThreshDesignerViewModel>(d, "_designerViewModel");
                    Field<TrackBar>(d, "trackBarMaskThresh").Value = 120;
                    Field<Button>(d, "button4").PerformClick();
                    // Sample (20, 50) shows board (53, 78), inside the first copper rectangle of
                    // Copper, where red is 220 but blue only 60.
                    inRed = At(designer.ThreshImage, 20, 50);
                    // Choosing the blue channel in the combo box recomputes the threshold image
                    // that is read next.
                    Field<ComboBox>(d, "comboBox1").SelectedIndex = (int)ColorChannel.B;
                    inBlue = At(designer.ThreshImage, 20, 50);
                    Field<Button>(d, "button3").PerformClick();
                });
                form.ShowThreshDesigner();
                Assert.Equal((255, 0), (inRed, inBlue));
                Assert.Equal(kept, form.BlockData.ParamSet.ThreshParam);
            });
        }

        [Fact]
        public void ShowsTheDefectsOfAVrsFileOnTheCamThumbnail()
        {
            // The reviewer's VRS output writes the .vrs of a reviewed side (its flaws all true)
            // with the CAD thumbnail (200 x 150, a tenth of the board) beside it.
            ReviewerTestData.Create(_dir);
            // The services get null constructor arguments and only their config paths; the VRS
            // service's private material library is set by reflection so that Export can reach the
            // library made here.
            var materialLib = new MaterialLibService(null) { Config = { MaterialLibPath = ReviewerTestData.MaterialLib(_dir) } };
            var output = new VrsOutputService(null) { Config = { OutputPath = Path.Combine(_dir, "VRS") } };
            typeof(VrsOutputService).GetField("_materialLib", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(output, materialLib);
            // Side 0001-B is the side written with three flaws, matching FlawCount 3.
            var item = new BoardSideItem(new BoardSideItemDto { Id = "0001-B", SequenceNO = 1, BoardSide = BoardSide.Back, FlawCount = 3 }, ReviewerTestData.Lot);
            var side = new BoardSideContext(item, ReviewerTestData.Results(_dir));
            using (var review = new BoardSideViewModel(side, materialLib, null))
            {
                // Init has to succeed so the side's flaws are loaded before they are marked.
                Assert.True(review.Init().Success);
                // Every flaw is set to NG; Export is private, so it is invoked by reflection with
                // the side.
                foreach (var flaw in side.Flaws) flaw.ResultType = ResultType.NG;
                var written = (SysaLix.Common.ActionResultValue)typeof(VrsOutputService)
                    .GetMethod("Export", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(output, new object[] { side });
                Assert.True(written.Success, written.Message);
            }

            // The path follows the lot and the SequenceNO 1 of the item above.
            var file = Path.Combine(_dir, "VRS", ReviewerTestData.Lot, "1", "B1.vrs");
            OnUiThread(alerts =>
            {
                using var viewer = new FormVrsDataViewer(file);
                viewer.Show();
                // DoEvents lets the viewer handle the messages queued by showing it before its
                // canvas is read.
                Application.DoEvents();
                var objects = Field<SysaLix.EasyCanvas.WindowsForms.CanvasPanel>(viewer, "canvasPanel1").Canvas.Layers[0].Objects;
                // Each flaw on the thumbnail, where it is on the board at a tenth.
                var expected = Enumerable.Range(0, 3).Select(i => new PointF(ReviewerTestData.FlawPosition(i).X / 10, ReviewerTestData.FlawPosition(i).Y / 10)).ToArray();
                // Flaws 0..2 sit at (150, 120), (600, 120) and (1050, 120) on the board, so the
                // expected thumbnail points are (15, 12), (60, 12) and (105, 12), each marked by
                // both a point and a circle.
                Assert.Equal(expected, objects.OfType<PointObject>().Select(d => d.Location).ToArray());
                Assert.Equal(expected, objects.OfType<CircleObject>().Select(d => d.Center).ToArray());

                // Cancelling the open dialog leaves the viewer as it was.
                var answered = false;
                // Any modal form other than the viewer is taken to be the open dialog.
                WhenShown(d => !(d is FormVrsDataViewer), d =>
                {
                    answered = true;
                    // Setting DialogResult on a modal form closes it and ends its ShowDialog.
                    d.DialogResult = DialogResult.Cancel;
                });
                Field<ToolStripButton>(viewer, "打开OToolStripButton").PerformClick();
                // The click returns only after the dialog has closed, so answered is already set.
                Assert.True(answered);
                Assert.Equal(expected, objects.OfType<PointObject>().Select(d => d.Location).ToArray());
            });
        }
    }
}
