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
using TestTool;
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
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "testtool-" + Guid.NewGuid().ToString("N"));

        public TestToolTests() => Directory.CreateDirectory(_dir);

        public void Dispose() => Directory.Delete(_dir, true);

        /// <summary>
        /// Runs the body with the Windows Forms synchronization context, as on the program's UI
        /// thread; message boxes that come up are closed and their text kept.
        /// </summary>
        private static void OnUiThread(Action<List<string>> body)
        {
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            var alerts = new List<string>();
            using var closer = new System.Windows.Forms.Timer { Interval = 50 };
            closer.Tick += (_, _) =>
            {
                foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name.Contains("MessageBox")).ToList())
                {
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

        private static T Await<T>(Task<T> task)
        {
            Pump(() => task.IsCompleted);
            return task.Result;
        }

        [Fact]
        public void StartsTheMainWindowWithAnalyticsOnTheStandIn()
        {
            var trace = new StringWriter();
            var listener = new TextWriterTraceListener(trace);
            Trace.Listeners.Add(listener);
            // Program.Main adds its error handler to Application.ThreadException; it is taken off
            // again afterwards.
            var handlers = typeof(Application).GetFields(BindingFlags.Static | BindingFlags.NonPublic)
                .First(f => f.FieldType == typeof(ThreadExceptionEventHandler));
            var before = handlers.GetValue(null);
            string title = null;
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
                typeof(FormMain).Assembly.GetType("TestTool.Program")
                    .GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
                Assert.Equal("算法测试工具", title);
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
            var bitmap = new Bitmap(240, 180, PixelFormat.Format24bppRgb);
            using (var g = Graphics.FromImage(bitmap))
            {
                var board = colour ? Color.FromArgb(150, 90, 60) : Color.FromArgb(152, 152, 152);
                g.Clear(Color.Black);
                using (var brush = new SolidBrush(board)) g.FillRectangle(brush, 30, 30, 180, 120);
                for (int i = 0; i < holes.Length; i += 2) g.FillRectangle(Brushes.Black, holes[i], holes[i + 1], 14, 14);
                g.FillRectangle(Brushes.Black, 110, 105, 95, 38);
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
            using (var board = Board(holes, label, false))
            using (var bgr = board.CloneData(true))
            using (var gray = bgr.Convert(PixelFormatInfo.Gray_8U))
                gray.SaveToBitmapFile(Path.Combine(folder, "Thumbnail.bmp"));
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
            int[] holesA = { 50, 50, 60, 120 }, holesB = { 100, 60, 60, 110 };
            MakeMaterial("K7", "P35", holesA, "K7 P35", true);
            MakeMaterial("K7", "Q48", holesB, "K7 Q48", false);
            var images = Path.Combine(_dir, "images");
            Directory.CreateDirectory(images);
            using (var a = Board(holesA, "K7 P35", true)) a.Save(Path.Combine(images, "a.bmp"), ImageFormat.Bmp);
            using (var b = Board(holesB, "K7 Q48", true)) b.Save(Path.Combine(images, "b.bmp"), ImageFormat.Bmp);
            using (var none = new Bitmap(240, 180, PixelFormat.Format24bppRgb))
            {
                using (var g = Graphics.FromImage(none)) g.FillRectangle(new SolidBrush(Color.FromArgb(150, 90, 60)), 90, 20, 60, 140);
                none.Save(Path.Combine(images, "c.bmp"), ImageFormat.Bmp);
            }

            var cwd = Environment.CurrentDirectory;
            Environment.CurrentDirectory = _dir;
            try
            {
                OnUiThread(alerts =>
                {
                    using (var form = new FormMain())
                    {
                        form.Show();
                        form.LoadMaterials();
                        Pump(() => form.LoadProgress?.IsCompleted == true);
                        Assert.Equal(new[] { "K7/P35", "K7/Q48" }, form.MaterialManager.MaterialLib.GetLoadedLayers());

                        form.OpenImageFolder(images);
                        Assert.Equal(new[] { "a.bmp", "b.bmp", "c.bmp" }, form.DetectionTasks.Select(d => d.FileName));
                        form.DetectImages(true);
                        var (a, b, c) = (form.DetectionTasks[0], form.DetectionTasks[1], form.DetectionTasks[2]);
                        Assert.Equal("K7/P35", a.MaterialFullName);
                        Assert.True(a.MatchRate > 0.9f, $"match {a.MatchRate}");
                        Assert.Equal("K7/Q48", b.MaterialFullName);
                        Assert.True(b.MatchRate > 0.9f, $"match {b.MatchRate}");
                        // The label text was read and holds the lot and the material.
                        Assert.Equal("Yes", a.OcrText);
                        Assert.Equal("Yes", b.OcrText);
                        Assert.Contains("K7 Q48", b.ResultValue.BoardMatchResult[0].LabelText);
                        Assert.Null(c.MaterialFullName);
                        Assert.Equal("未匹配资料", c.StatusText);
                    }

                    // The results are cached beside the images and come back with them.
                    Assert.True(File.Exists(Path.Combine(images, "a.json")));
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
    }
}
