/*
 * Drives the IKap capture board through its factory, grabbing line-scan frames and checking their
 * pixels against the pattern the board generates. A test opens the first enumerated device and
 * subscribes to the board's events with handlers that only queue what they receive. It then calls
 * StartGrab, takes each frame from the queue, waits for the frame's end before reading pixels, and
 * disposes the frame to give its buffer back. StopGrab ends a grab, and Dispose in a finally block
 * closes the board so the next test can open it.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.InteropServices;
using SysaLix.IKapBoard;
using SysaLix.Imaging;
using Xunit;

namespace Tests.IKapBoard
{
    /// <summary>
    /// The board (libIKapBoard.so) is one per process: tests that open it share this collection.
    /// </summary>
    [Collection("IKap board")]
    public class CaptureBoardTests
    {
        // 2000 lines at 5000 Hz: each frame takes 0.4 s.
        private static CameraConfiguration Setting(int bufferCount) =>
            new CameraConfiguration { Width = 64, Height = 2000, BufferCount = bufferCount, IntegrationTriggerFrequency = 5000 };

        /// <summary>
        /// Takes the first device the factory lists and fails the test, with the board's own
        /// message, if that device cannot be created or opened.
        /// </summary>
        private static CaptureBoard OpenBoard(Factory factory)
        {
            var board = factory.GetInstance(factory.EnumerateDevice()[0]);
            Assert.True(board.Success, board.Message);
            Assert.True(board.Data.Open().Success);
            return board.Data;
        }

        /// <summary>The board's generated line-scan image, BGR 8 bit.</summary>
        private static void AssertPattern(Frame frame, long frameIndex)
        {
            IBitmapData image = frame.ImageData;
            Assert.Equal(PixelFormatInfo.BGR_8U, image.PixelFormat);
            Assert.Equal(64, image.Width);
            Assert.Equal(2000, image.Height);
            var pixels = new byte[image.Stride * image.Height];
            // Copies whole rows including any stride padding; the loop below reads only the first
            // Width × 3 bytes of each row.
            Marshal.Copy(image.Scan0, pixels, 0, pixels.Length);
            // Each channel byte must equal x + y + 16 × frameIndex + 64 × c, wrapped to a byte: in
            // frame 1, pixel (3, 5) channel 2 holds 3 + 5 + 16 + 128 = 152; in frame 0, pixel (63,
            // 1999) channel 2 holds 2190 mod 256 = 142.
            for (int y = 0; y < image.Height; y++)
                for (int x = 0; x < image.Width; x++)
                    for (int c = 0; c < 3; c++)
                        if (pixels[y * image.Stride + x * 3 + c] != (byte)(x + y + 16 * frameIndex + 64 * c))
                            Assert.Fail($"frame {frameIndex}: pixel ({x},{y}) channel {c} is {pixels[y * image.Stride + x * 3 + c]}");
        }

        [Fact]
        public void BoardGrabsPatternFramesRaisesTriggerEndAndGrabsAgainAfterStop()
        {
            var config = Path.Combine(Path.GetTempPath(), "board-" + Guid.NewGuid().ToString("N") + ".vlcf");
            // A minimal board config, written to a unique temp file and loaded before the grab.
            File.WriteAllText(config, "[Board]\nIKP_IMAGE_TYPE=1\nIKP_DATA_FORMAT=8\n");
            var frames = new BlockingCollection<Frame>();
            var triggerEnds = new BlockingCollection<long>();
            var board = OpenBoard(new Factory());
            try
            {
                Assert.True(board.LoadConfigFile(config).Success);
                // The handlers only queue, so all assertions run on the test thread rather than
                // inside the board's callbacks.
                board.FrameStarted += (s, e) => frames.Add(e.Frame);
                board.GenericInput1Event += (s, e) => triggerEnds.Add(e.FrameIndex);
                // Two rounds show that after StopGrab the board can grab again and numbers its
                // frames from 0 once more.
                for (int grab = 0; grab < 2; grab++)
                {
                    Assert.True(board.StartGrab(Setting(2)).Success);
                    for (long k = 0; k < 3; k++)
                    {
                        Assert.True(frames.TryTake(out var frame, 5000), $"grab {grab}: no frame {k}");
                        Assert.Equal(k, frame.FrameIndex);
                        // Pixels are checked only after WaitFrameEnd confirms, within 5 s, that
                        // the frame's transfer has finished.
                        Assert.True(frame.WaitFrameEnd(5000));
                        AssertPattern(frame, k);
                        Assert.True(triggerEnds.TryTake(out var end, 5000));
                        // Reported from the worker thread's frame, which may not yet have reached frame k at its end.
                        Assert.InRange(end, Math.Max(0, k - 1), k);
                        // Disposing returns the frame's buffer to the board for later frames.
                        frame.Dispose();
                        Assert.True(frame.IsDisposed);
                    }
                    Assert.True(board.StopGrab().Success);
                    Assert.False(board.IsGrabStarted);
                    while (frames.TryTake(out var late, 300)) late.Dispose();
                    while (triggerEnds.TryTake(out _)) { }
                }
            }
            finally
            {
                board.Dispose();
                File.Delete(config);
            }
        }

        [Fact]
        public void BoardThatDoesNotExistFailsAndTheBoardThatDoesStillOpens()
        {
            var factory = new Factory();
            var devices = factory.EnumerateDevice();
            Assert.Single(devices);

            // Index 1 does not exist when only one device is listed, so GetInstance must report
            // NotFound.
            var missing = factory.GetInstance(new CaptureBoardInfo { Index = 1, Name = devices[0].Name });
            Assert.False(missing.Success);
            Assert.Equal(ActionCode.NotFound, missing.Code);

            // A failed lookup must leave the factory able to hand out the real board, and Dispose
            // must also close it.
            var board = OpenBoard(factory);
            board.Dispose();
            Assert.False(board.IsOpen);
        }

        [Fact]
        public void MissingConfigFileFailsWithTheBoardsError()
        {
            var board = OpenBoard(new Factory());
            try
            {
                // A unique name that was never written, so this file cannot exist.
                var result = board.LoadConfigFile(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".vlcf"));
                Assert.False(result.Success);
                // IKStatus_ConfigFilePathInvalid, read back through IKapGetLastError.
                Assert.Contains("0x00000009", result.Message);
            }
            finally
            {
                board.Dispose();
            }
        }

        [Fact]
        public void FrameIsLostWhileItsBufferIsHeldAndTheNextFollowsOnRelease()
        {
            var frames = new BlockingCollection<Frame>();
            var lost = new BlockingCollection<long>();
            var board = OpenBoard(new Factory());
            try
            {
                board.FrameStarted += (s, e) => frames.Add(e.Frame);
                board.FrameLost += (s, e) => lost.Add(e.FrameIndex);
                // Only one buffer: while the first frame is held undisposed, the board has nowhere
                // to put the next one, and no new frame is announced.
                Assert.True(board.StartGrab(Setting(1)).Success);

                Assert.True(frames.TryTake(out var first, 5000));
                Assert.True(first.WaitFrameEnd(5000));
                // The index reported is the worker thread's, which follows the stand-in's transfer end on its own poll.
                Assert.True(lost.TryTake(out _, 5000));
                Assert.True(board.LostFrames > 0);
                Assert.False(frames.TryTake(out _, 0));

                first.Dispose();
                Assert.True(frames.TryTake(out var second, 5000));
                // After the release, the next delivered frame is index 1 and carries frame 1's
                // pattern.
                Assert.Equal(1, second.FrameIndex);
                Assert.True(second.WaitFrameEnd(5000));
                AssertPattern(second, 1);
                second.Dispose();
                Assert.True(board.StopGrab().Success);
            }
            finally
            {
                board.Dispose();
            }
        }

        [Fact]
        public void ExternalBuffersReceiveTheFrames()
        {
            var setting = Setting(2);
            setting.UseExternalBuffer = true;
            // Each buffer holds one 64 × 2000 BGR 8-bit frame: 64 × 3 × 2000 = 384000 bytes.
            setting.BufferAddress = new[] { Marshal.AllocHGlobal(64 * 3 * 2000), Marshal.AllocHGlobal(64 * 3 * 2000) };
            var frames = new BlockingCollection<Frame>();
            var board = OpenBoard(new Factory());
            try
            {
                board.FrameStarted += (s, e) => frames.Add(e.Frame);
                Assert.True(board.StartGrab(setting).Success);
                Assert.True(frames.TryTake(out var frame, 5000));
                Assert.True(frame.WaitFrameEnd(5000));
                // The first frame must land directly in the first caller-owned buffer, not in one
                // the board allocated.
                Assert.Equal(setting.BufferAddress[0], frame.ImageData.Scan0);
                AssertPattern(frame, 0);
                Assert.True(board.StopGrab().Success);
                frame.Dispose();
            }
            finally
            {
                board.Dispose();
                // Freed only after the board is disposed, so the board no longer holds their
                // addresses.
                foreach (var address in setting.BufferAddress) Marshal.FreeHGlobal(address);
            }
        }
    }
}
