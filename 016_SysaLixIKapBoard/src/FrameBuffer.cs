/*
 * Wraps one board frame-buffer slot, given by a device handle and an index. The constructor asks
 * the driver for the slot's memory address, which Data then exposes. The driver's status is cached
 * in one field, and only UpdateBufferStatus refreshes it. GetBufferStatus and both wait loops only
 * read that cache, so they see progress only while something else keeps calling
 * UpdateBufferStatus. Release hands the slot back to the driver and resets the lock and frame
 * index.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using SysaLix.IKapBoard.ClassLibrary;
namespace SysaLix.IKapBoard
{
    public sealed class FrameBuffer : IDisposable
    {
        private readonly ILogger _logger;

        private readonly IntPtr _deviceHandle;

        private readonly IntPtr _bufferPtr;

        /// <summary>
        /// This is the last snapshot fetched from the driver, and only UpdateBufferStatus writes
        /// it.
        /// </summary>
        private ClassLibrary.IKapBoard.IKAPBUFFERSTATUS _bufferStatus;

        public int Index
        {
            get;
        }

        public int Width
        {
            get;
        }

        public int Height
        {
            get;
        }

        internal ImageType ImageType
        {
            get;
        }

        public int PixelFormat { get; }

        public IntPtr Data => _bufferPtr;

        public bool Locked
        {
            get;
            internal set;
        }

        public bool IsDisposed
        {
            get;
            private set;
        }

        public long CurrentFrameIndex
        {
            get;
            internal set;
        }

        internal FrameBuffer(ILogger logger, IntPtr deviceHandle, int index, int width, int height, ImageType imageType, int pixelFormat)
        {
            _logger = logger;
            _deviceHandle = deviceHandle;
            Index = index;
            Width = width;
            Height = height;
            ImageType = imageType;
            PixelFormat = pixelFormat;
            // Data returns whatever address the driver writes into _bufferPtr here.
            ClassLibrary.IKapBoard.IKapGetBufferAddress(deviceHandle, index, ref _bufferPtr);
        }

        internal ClassLibrary.IKapBoard.IKAPBUFFERSTATUS UpdateBufferStatus()
        {
            ClassLibrary.IKapBoard.IKapGetBufferStatus(_deviceHandle, Index, ref _bufferStatus);
            return _bufferStatus;
        }

        /// <summary>
        /// Polls the cached status every 50 ms until Lines reaches targetLine, the transfer stops
        /// or the token is cancelled. For example, with Height 1000 and target 500, a snapshot of
        /// 300 lines still transferring keeps looping; a later snapshot of 520 returns true.
        /// </summary>
        public bool WaitLine(int targetLine, CancellationToken token)
        {
        
            if (IsDisposed)
            {
                return true;
            }

            // A target above the frame height can never be reached, so fail at once; targetLine
            // equal to Height is still allowed.
            if (targetLine > Height)
            {
                return false;
            }

            var status = GetBufferStatus();
            if (!status.IsTransferring)
            {
                return status.Lines >= targetLine;
            }
        
            while (!token.IsCancellationRequested)
            {
                status = GetBufferStatus();
                if (status.Lines >= targetLine)
                {
                    return true;
                }

                if (!status.IsTransferring)
                {
                    break;
                }

                Thread.Sleep(50);
            }
            // Reached after the transfer ends or on cancellation; reports whether the last
            // snapshot already held enough lines.
            return status.Lines >= targetLine;
        }


        /// <summary>
        /// Returns true once a snapshot shows no transfer in progress, and false only if the token
        /// is cancelled first.
        /// </summary>
        public bool WaitFrameEnd(CancellationToken token)
        {
            if (IsDisposed)
            {
                return true;
            }

            while (!token.IsCancellationRequested)
            {
                if (GetBufferStatus().IsTransferring)
                {
                    Thread.Sleep(50);
                    continue;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// IsDisposed becomes true even when Release fails.
        /// </summary>
        public void Dispose()
        {
            Release();
            IsDisposed = true;
        }

        /// <summary>
        /// A return code of 1 counts as success. On failure it logs the code in hex and leaves
        /// Locked and CurrentFrameIndex unchanged. On success it refreshes the status, sets the
        /// index to -1 and clears Locked.
        /// </summary>
        internal bool Release()
        {
            var result = ClassLibrary.IKapBoard.IKapReleaseBuffer(_deviceHandle, Index);
            if (result != 1)
            {
                _logger.WriteLine($"FrameIndex_{CurrentFrameIndex} BufferIndex_{Index} | ReleaseBufferError 0x{result:X8}");

                return false;
            }
            _logger.WriteLine($"FrameIndex_{CurrentFrameIndex} BufferIndex_{Index} | ReleaseBuffer OK");
            UpdateBufferStatus();

            CurrentFrameIndex = -1;
            Locked = false;
            return true;
        }

        /// <summary>
        /// Each flag is true only when its native field is exactly 1.
        /// </summary>
        public BufferStatus GetBufferStatus() => new(Width, Height, (int)_bufferStatus.uLineNum, _bufferStatus.uEmpty == 1, _bufferStatus.uTransfer == 1, _bufferStatus.uFull == 1);
    }
}
