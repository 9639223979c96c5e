/*
 * Creates a BMP file on disk and exposes its pixel area as memory-mapped image data, so pixel
 * writes through Scan0 land directly in the file. The constructor writes the header, sets the file
 * to its full size, maps it and takes a raw pointer. Dispose flushes the view, then releases the
 * pointer, the view and the mapping, in that order. Copying pixels out goes through
 * BitmapDataCore.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;

namespace SysaLix.Imaging.Files
{
    /// <summary>
    /// 直接映射在 BMP 文件上的图像数据：写入像素即写入文件，释放时关闭文件。
    /// 行按 4 字节对齐、自上而下存放（与 BitmapFileEncoder 写出的格式相同）。
    /// </summary>
    public sealed class BitmapFile : IBitmapData
    {
        private readonly MemoryMappedFile _file;
        private readonly MemoryMappedViewAccessor _view;

        public IntPtr Scan0 { get; }
        public int Width { get; }
        public int Height { get; }
        public int Stride { get; }
        public PixelFormatInfo PixelFormat { get; }
        public bool IsDisposed { get; private set; }
        public int BytesPerPixel => PixelFormat.BytesPerPixel;

        private unsafe BitmapFile(string file, int width, int height, PixelFormatInfo pixelFormat)
        {
            Width = width;
            Height = height;
            PixelFormat = pixelFormat;
            // Rows are padded to 4 bytes: width 5 in BGR_8U gives 15 bytes, rounded up to 16.
            Stride = pixelFormat.GetStride(width, true);
            long headerLength;
            using (var fs = new FileStream(file, FileMode.Create, FileAccess.ReadWrite))
            {
                BitmapFileEncoder.WriteHeader(pixelFormat, width, height, fs);
                // The stream position right after the header is written equals the header's
                // length, so the pixel area starts there.
                headerLength = fs.Position;
                // The file must reach its full size before it is mapped, because a mapping created
                // with capacity 0 covers the file only as large as it is at that moment.
                fs.SetLength(headerLength + (long)Stride * height);
            }
            _file = MemoryMappedFile.CreateFromFile(file, FileMode.Open, null, 0, MemoryMappedFileAccess.ReadWrite);
            _view = _file.CreateViewAccessor();
            byte* p = null;
            // AcquirePointer must be paired with the ReleasePointer call in Dispose.
            _view.SafeMemoryMappedViewHandle.AcquirePointer(ref p);
            // PointerOffset is added because the view's pointer can start before the requested
            // view offset.
            Scan0 = new IntPtr(p + _view.PointerOffset + headerLength);
        }

        /// <summary>
        /// 创建（覆盖）BMP 文件并返回映射在其像素区上的图像数据
        /// </summary>
        public static BitmapFile CreateFile(string file, int width, int height, PixelFormatInfo pixelFormat)
        {
            return new BitmapFile(file, width, height, pixelFormat);
        }

        public void CopyPixelsTo(Rect thisRect, CopyDst target) => BitmapDataCore.CopyPixels(this, thisRect, target);

        public void Dispose()
        {
            // Repeated calls return here, so the pointer is released only once.
            if (IsDisposed) return;
            IsDisposed = true;
            _view.Flush();
            _view.SafeMemoryMappedViewHandle.ReleasePointer();
            _view.Dispose();
            _file.Dispose();
        }
    }
}
