/*
 * Starts the ImageViewer form by reflection with one file argument, then drives it the way a user
 * would. It reads private controls by field name, raises panel mouse events through Control's
 * protected handlers and reads colours back from the screen. The constructor writes a colour BMP
 * and a raw file with its info file into a new temp folder, and Dispose closes the form and
 * deletes the folder. A modal dialog blocks the code that opens it, so WithDialogs answers such
 * dialogs from timer ticks, which keep running inside the dialog's message loop.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SysaLix.EasyCanvas;
using SysaLix.EasyCanvas.WindowsForms;
using SysaLix.Imaging;
using SysaLix.Imaging.Files;
using Xunit;
using Point = System.Drawing.Point;

namespace Tests.Canvas
{
    /// <summary>
    /// The ImageViewer program's form, driven as a user would: files on the command line, the
    /// toolbar, the mouse and the dialogs.
    /// </summary>
    [Collection("Canvas windows")]
    public class ImageViewerTests : IDisposable
    {
        /// <summary>
        /// The type is resolved once, with throwOnError set to true, so a missing type fails the
        /// whole class at type initialisation.
        /// </summary>
        private static readonly Type Viewer = Type.GetType("ImageViewer.BitmapDataViewer, ImageViewer", true);

        private readonly string _dir = Path.Combine(Path.GetTempPath(), "viewer-" + Guid.NewGuid().ToString("N"));
        private readonly string _bmp;
        private readonly string _raw;
        private Form _form;

        public ImageViewerTests()
        {
            Directory.CreateDirectory(_dir);
            // A 64 x 48 colour bitmap with one marked pixel, and a 32 x 16 Gray_8U raw file whose
            // pixels are 8 x their column.
            _bmp = Path.Combine(_dir, "color.bmp");
            using (var bitmap = new Bitmap(64, 48, PixelFormat.Format24bppRgb))
            {
                // Everything except the marked pixel (5,5) is (200,40,40), the colour the first
                // theory expects at the centre.
                using (var g = Graphics.FromImage(bitmap)) g.Clear(Color.FromArgb(200, 40, 40));
                bitmap.SetPixel(5, 5, Color.FromArgb(10, 20, 30));
                bitmap.Save(_bmp, ImageFormat.Bmp);
            }

            _raw = Path.Combine(_dir, "gray.raw");
            // Rows of 32 bytes with no padding. Byte i is (i % 32) * 8, so column 5 holds 40 and
            // column 16 holds 128.
            File.WriteAllBytes(_raw, Enumerable.Range(0, 32 * 16).Select(i => (byte)(i % 32 * 8)).ToArray());
            File.WriteAllText(_raw + ".info", "Width=32\r\nHeight=16\r\nPixelFormat=Gray_8U\r\n");
        }

        public void Dispose()
        {
            _form?.Dispose();
            Directory.Delete(_dir, true);
        }

        private Form Start(string file)
        {
            // NonPublic allows a non-public constructor. The string array is wrapped in an object
            // array so that it is passed as the single argument.
            _form = (Form)Activator.CreateInstance(Viewer, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, new object[] { new[] { file } }, null);
            _form.Show();
            Application.DoEvents();
            return _form;
        }

        /// <summary>
        /// GetField returns null for an unknown name, and GetValue on that null throws
        /// NullReferenceException.
        /// </summary>
        private T Get<T>(string field) => (T)Viewer.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_form);

        private CanvasPanel Panel => Get<CanvasPanel>("canvasPanel1");

        private void Mouse(string method, MouseButtons button, PointF at, int delta = 0)
        {
            // Calls Control's protected handler on the panel, so the panel's overrides and the
            // form's subscribed handlers run. The coordinates are truncated to int.
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(Panel, new object[] { new MouseEventArgs(button, 1, (int)at.X, (int)at.Y, delta) });
        }

        /// <summary>
        /// The colour on the screen at a point of the canvas.
        /// </summary>
        private Color Screen(PointF at)
        {
            // Lets pending paints finish first. The pixel is copied from the screen, so the form
            // must be visible and uncovered.
            Application.DoEvents();
            using (var shot = new Bitmap(1, 1))
            {
                using (var g = Graphics.FromImage(shot))
                    g.CopyFromScreen(Panel.PointToScreen(Point.Round(at)), Point.Empty, new Size(1, 1));
                return shot.GetPixel(0, 0);
            }
        }

        /// <summary>
        /// Runs the action while a timer answers every other window that comes up.
        /// </summary>
        private static void WithDialogs(Action<Form> answer, Action action)
        {
            using (var timer = new System.Windows.Forms.Timer { Interval = 200 })
            {
                // Answering a dialog can run a nested message loop in which the timer ticks again.
                // The flag skips those ticks.
                var busy = false;
                timer.Tick += (_, _) =>
                {
                    if (busy) return;
                    busy = true;
                    // ToArray takes a snapshot, because answering can close forms and change
                    // OpenForms. Only modal forms are answered.
                    foreach (var dialog in Application.OpenForms.Cast<Form>().Where(d => d.Modal).ToArray())
                        answer(dialog);
                    busy = false;
                };
                timer.Start();
                action();
            }
        }

        private static void WaitFor(Func<bool> done)
        {
            // Gives up after 500 rounds of about 10 ms. The final assert evaluates done again, so
            // a timeout fails the test.
            for (var i = 0; i < 500 && !done(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }

            Assert.True(done());
        }

        [Theory]
        [InlineData("color.bmp", "64x48", 200, 40, 40)]
        [InlineData("gray.raw", "32x16", 128, 128, 128)]
        public void StartsWithABmpOrRawFileAndShowsIt(string file, string size, int r, int g, int b)
        {
            Start(Path.Combine(_dir, file));
            Assert.Equal(size, Get<ToolStripStatusLabel>("labelFull").Text);
            // The small image is centred at scale 1: the canvas centre shows its middle.
            var shown = Screen(Panel.Canvas.ViewPort.GetCtrlCenter());
            // Each channel may differ by up to 8. For the raw file, the centre column 16 shows
            // grey 128.
            Assert.InRange(shown.R, r - 8, r + 8);
            Assert.InRange(shown.G, g - 8, g + 8);
            Assert.InRange(shown.B, b - 8, b + 8);
        }

        [Fact]
        public void WheelZoomsPanMovesFitAndActualSizeSetTheScale()
        {
            Start(_bmp);
            var view = Panel.Canvas.ViewPort;
            var at = new PointF(100, 100);
            var real = view.ToRealPoint(at);

            // A delta of 120 takes the scale from 1 to 1.5 and keeps the real point under the
            // mouse in place.
            Mouse("OnMouseWheel", MouseButtons.None, at, 120);
            Assert.Equal(1.5f, view.Scale);
            Assert.Equal(real, view.ToRealPoint(at));
            Assert.Equal($"{1.5f:P2}", Get<ToolStripStatusLabel>("lableScale").Text);

            var offset = view.PhysicalOffset;
            Mouse("OnMouseDown", MouseButtons.Right, at);
            Mouse("OnMouseMove", MouseButtons.Right, new PointF(130, 80));
            Mouse("OnMouseUp", MouseButtons.Right, new PointF(130, 80));
            // A right drag of (+30,-20) screen pixels moves the offset by the same amount even at
            // scale 1.5.
            Assert.Equal(new PointF(offset.X + 30, offset.Y - 20), view.PhysicalOffset);

            Get<ToolStripButton>("toolStripButton1").PerformClick();
            // Fit uses the smaller ratio of view size to the 64 x 48 image. The second button goes
            // back to 1.
            Assert.Equal(Math.Min(view.ViewPortSize.Width / 64, view.ViewPortSize.Height / 48), view.Scale, 3);
            Get<ToolStripButton>("toolStripButton2").PerformClick();
            Assert.Equal(1f, view.Scale);
        }

        [Fact]
        public void ThePixelUnderTheMouseIsReadOut()
        {
            Start(_raw);
            var view = Panel.Canvas.ViewPort;
            // Real (5.5, 3.5) is the middle of pixel column 5, row 3. Its value is 5 * 8 = 40.
            // Real (-3, 3) lies left of the image.
            Mouse("OnMouseMove", MouseButtons.None, view.ToViewPoint(new PointF(5.5f, 3.5f)));
            Assert.Equal("[5, 3]", Get<ToolStripStatusLabel>("toolStripStatusLabel12").Text);
            Assert.Contains("40", Get<ToolStripStatusLabel>("lbPixelValue").Text);
            Mouse("OnMouseMove", MouseButtons.None, view.ToViewPoint(new PointF(-3, 3)));
            Assert.Equal("N/A", Get<ToolStripStatusLabel>("lbPixelValue").Text);
        }

        [Fact]
        public void TheBrightnessDialogBrightensTheDisplay()
        {
            Start(_raw);
            var centre = Panel.Canvas.ViewPort.GetCtrlCenter();
            var before = Screen(centre);

            Get<ToolStripButton>("toolStripButton4").PerformClick();
            // Single finds the dialog as soon as the click returns, so this dialog opens modeless
            // and the test can set its controls directly.
            using (var dialog = Application.OpenForms.Cast<Form>().Single(f => f.Text == "亮度滤镜"))
            {
                ((CheckBox)dialog.Controls.Find("checkBox1", true).Single()).Checked = true;
                ((TrackBar)dialog.Controls.Find("trackBar2", true).Single()).Value = 600;
                var after = Screen(centre);
                // The centre starts at grey 128, and its red must rise by more than 20.
                Assert.True(after.R > before.R + 20, $"{before} -> {after}");
                dialog.Close();
            }
        }

        [Fact]
        public void TheImageIsSavedAsAnotherFile()
        {
            Start(_raw);
            var copy = Path.Combine(_dir, "copy.bmp");
            var save = Get<ToolStripButton>("保存SToolStripButton");
            WithDialogs(dialog =>
            {
                // The file dialog: its file name box, then its accept button.
                var controls = new List<Control>();
                void Collect(Control c)
                {
                    controls.Add(c);
                    foreach (Control child in c.Controls) Collect(child);
                }

                Collect(dialog);
                // Types the full path into the first editable drop-down and accepts. WaitFor then
                // waits until the button is enabled again and the file exists.
                controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = copy;
                dialog.AcceptButton.PerformClick();
            }, () =>
            {
                save.PerformClick();
                WaitFor(() => save.Enabled && File.Exists(copy));
            });

            using (var original = FileHelper.LoadLBTRawFile(_raw))
            using (var saved = FileHelper.LoadBitmapFile(copy, true))
            {
                Assert.Equal(original.PixelFormat, saved.PixelFormat);
                // Pixel (31,15) holds 31 * 8 = 248 and (3,2) holds 24. Both must come through the
                // save and reload unchanged.
                Assert.Equal(original.GetPixel<Gray_8U>(31, 15).ToString(), saved.GetPixel<Gray_8U>(31, 15).ToString());
                Assert.Equal(original.GetPixel<Gray_8U>(3, 2).ToString(), saved.GetPixel<Gray_8U>(3, 2).ToString());
            }
        }

        [Fact]
        public void AFileItCannotReadGivesItsMessage()
        {
            var bad = Path.Combine(_dir, "bad.bmp");
            File.WriteAllText(bad, "not an image");
            var messages = new List<string>();
            WithDialogs(dialog =>
            {
                messages.Add(dialog.Text);
                dialog.Close();
            }, () => Start(bad));

            // Exactly one modal dialog must appear, with this title. The form stays open and shows
            // no size.
            Assert.Equal(new[] { "操作失败" }, messages);
            Assert.True(_form.Visible);
            Assert.Equal("-", Get<ToolStripStatusLabel>("labelFull").Text);
            // With no image, fit and 1:1 leave the empty form as it is.
            Get<ToolStripButton>("toolStripButton1").PerformClick();
            Get<ToolStripButton>("toolStripButton2").PerformClick();
            Assert.Equal("-", Get<ToolStripStatusLabel>("labelFull").Text);
        }
    }
}
