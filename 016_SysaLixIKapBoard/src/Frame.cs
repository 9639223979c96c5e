/*
 * Wraps one acquired frame held in a FrameBuffer, exposing its pixels as bitmap data and letting
 * callers block until given lines or the whole frame arrive. The wait methods and GetBufferStatus
 * pass through to the buffer and throw once the frame is disposed. Release hands the buffer back
 * only while the buffer's current frame index still equals this frame's, so an outdated Frame
 * cannot release a buffer that has moved on to another frame.
 */
using System;
using System.Threading;
using SysaLix.Imaging;
using SysaLix.IKapBoard.ClassLibrary;

namespace SysaLix.IKapBoard
{
    public sealed class Frame : IDisposable
    {
        public long FrameIndex { get; }

        public DateTime Timestamp { get; internal set; }

        public IBitmapData ImageData { get; }

        public int Width => _frameBuffer.Width;

        public int Height => _frameBuffer.Height;

        public bool IsDisposed { get; private set; }

        private readonly Logger _logger;
        private readonly FrameBuffer _frameBuffer;
        public int CameraIndex { get; }

        // 获取图像缓冲状态
        public BufferStatus GetBufferStatus()
        {
            ThrowIfDisposed();
            return _frameBuffer.GetBufferStatus();
        }

        internal Frame(Logger logger, int camIndex, FrameBuffer frameBuffer, long frameIndex)
        {
            CameraIndex = camIndex;
            FrameIndex = frameIndex;
            _logger = logger;
            _frameBuffer = frameBuffer;
            ImageType imageType = _frameBuffer.ImageType;
            int bits = _frameBuffer.PixelFormat;
            PixelFormatInfo pixelFormat = PixelFormatInfo.Gray_8U;
            // A bit depth above 8 selects the 16-bit format: monochrome at 12 bits gives Gray_16U
            // and colour at 8 bits gives BGR_8U. Any other image type keeps Gray_8U.
            switch (imageType)
            {
                case ImageType.IKP_IMAGE_TYPE_VAL_MONOCHROME:
                    pixelFormat = bits > 8 ? PixelFormatInfo.Gray_16U : PixelFormatInfo.Gray_8U;
                    break;
                case ImageType.IKP_IMAGE_TYPE_VAL_COLORFUL:
                    pixelFormat = bits > 8 ? PixelFormatInfo.BGR_16U : PixelFormatInfo.BGR_8U;
                    break;
            }
            // The stride comes from the chosen format and the buffer width, and the bitmap is
            // built over the buffer's Data with that layout.
            int stride = pixelFormat.GetStride(_frameBuffer.Width, false);
            ImageData = new BitmapDataCore(_frameBuffer.Data, _frameBuffer.Width, _frameBuffer.Height, stride, pixelFormat);
        }

        public bool WaitFrameEnd(CancellationToken token)
        {
            ThrowIfDisposed();
            return _frameBuffer.WaitFrameEnd(token);
        }

        /// <summary>
        /// The timeout overloads wrap the milliseconds in a token source that cancels after that
        /// delay and dispose it once the wait returns.
        /// </summary>
        public bool WaitFrameEnd(int millisecondsTimeout)
        {
            ThrowIfDisposed();
            using (var cts = new CancellationTokenSource(millisecondsTimeout))
            {
                return _frameBuffer.WaitFrameEnd(cts.Token);
            }
        }

        public bool WaitLine(int targetLine, int millisecondsTimeout)
        {
            ThrowIfDisposed();
            using (var cts = new CancellationTokenSource(millisecondsTimeout))
            {
                return _frameBuffer.WaitLine(targetLine, cts.Token);
            }
        }

        public bool WaitLine(int targetLine, CancellationToken token)
        {
            ThrowIfDisposed();
            return _frameBuffer.WaitLine(targetLine, token);
        }

        public bool Release()
        {
            // A different current index means the buffer now serves another frame, so the mismatch
            // is logged and nothing is released.
            if (_frameBuffer.CurrentFrameIndex != FrameIndex)
            {
                _logger.WriteLine($"FrameIndex_{FrameIndex} BufferIndex_{_frameBuffer.Index} | DisposeFrame->Buffer.CurrentFrameIndex({_frameBuffer.CurrentFrameIndex}) != FrameIndex");
                return false;
            }
            // The image data is disposed only after the buffer accepts the release.
            if (!_frameBuffer.Release())
                return false;
            (ImageData as IDisposable)?.Dispose();
            return true;
        }

        public void Dispose()
        {
            if (IsDisposed)
                return;
            // The frame counts as disposed only when Release succeeds, so after a failed release
            // it stays usable and a later Dispose tries again.
            IsDisposed = Release();
        }

        private void ThrowIfDisposed()
        {
            if (IsDisposed)
                throw new ObjectDisposedException("Frame");
        }
    }
}
