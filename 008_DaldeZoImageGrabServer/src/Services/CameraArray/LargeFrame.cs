/*
 * Holds one camera's state on one board: the strip being filled, how many lines of that strip are
 * filled, the board's line count so far and a finished flag. Disposing releases only the current
 * strip.
 */
using SysaLix.Imaging;
using System;

namespace DaldeZo.ImageGrabServer.Services.CameraArray
{
    /// <summary>
    /// 一个相机在一块板上的图像：当前正在填充的条带和本板已收到的行数
    /// </summary>
    internal sealed class LargeFrame : IDisposable
    {
        public LargeFrame(IBitmapData image, int frameIndex)
        {
            Image = image;
            FrameIndex = frameIndex;
        }

        /// <summary>
        /// 正在填充的条带，填满后交出，换成新的条带
        /// </summary>
        public IBitmapData Image { get; set; }

        public int FrameIndex { get; }

        /// <summary>
        /// 当前条带已填的行数
        /// </summary>
        public int StripLines { get; set; }

        /// <summary>
        /// 本板已收到的行数
        /// </summary>
        public int Lines { get; set; }

        public bool IsFinished { get; set; }

        public void Dispose()
        {
            // Clearing the reference after disposal makes a second Dispose do nothing.
            Image?.Dispose();
            Image = null;
        }
    }
}
