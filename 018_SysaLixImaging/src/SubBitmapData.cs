using System;
using System.Diagnostics;
using SysaLix.Imaging.Diagnostics;

namespace SysaLix.Imaging
{
    /// <summary>
    /// 父图像中一个矩形区域的视图，与父图像共享内存；不能比父图像活得更久
    /// </summary>
    [DebuggerTypeProxy(typeof(BitmapDataDebugView))]
    public class SubBitmapData : IBitmapData
    {
        public IBitmapData Parent { get; }
        public int X { get; }
        public int Y { get; }

        public IntPtr Scan0 { get; protected set; }
        public int Width { get; }
        public int Height { get; }
        public virtual int Stride { get; }
        public PixelFormatInfo PixelFormat => Parent.PixelFormat;
        public bool IsDisposed { get; protected set; }
        public int BytesPerPixel => Parent.BytesPerPixel;

        public unsafe SubBitmapData(IBitmapData parent, int x, int y, int width, int height)
        {
            Parent = parent;
            X = x;
            Y = y;
            Width = width;
            Height = height;
            Stride = parent.Stride;
            Scan0 = new IntPtr(parent.GetPixelPointer(x, y));
        }

        public void CopyPixelsTo(Rect thisRect, CopyDst target) => BitmapDataCore.CopyPixels(this, thisRect, target);

        public virtual void Dispose()
        {
            IsDisposed = true;
        }

        public override string ToString() => $"{Width}x{Height},{PixelFormat} at ({X},{Y})";
    }

    /// <summary>
    /// 父图像一个矩形区域的副本，释放时把 Scan0 处的像素写回父图像的对应区域。
    /// Scan0 默认指向本对象自己的副本，改为其它缓冲区（同样的行跨度）时写回的就是那块缓冲区。
    /// </summary>
    public sealed class SubBitmapDataRef : SubBitmapData
    {
        private readonly BitmapData _copy;

        public SubBitmapDataRef(IBitmapData parent, int x, int y, int width, int height)
            : base(parent, x, y, width, height)
        {
            _copy = parent.CloneData(new Rect(x, y, width, height), false);
            Scan0 = _copy.Scan0;
        }

        public new IntPtr Scan0
        {
            get => base.Scan0;
            set => base.Scan0 = value;
        }

        public override int Stride => _copy.Stride;

        public override void Dispose()
        {
            if (IsDisposed) return;
            if (!Parent.IsDisposed)
            {
                var src = new CopySrc(Scan0, Stride, Width, Height, BytesPerPixel);
                Utility.BitmapDataCopy.CopyPixels(src, new CopyDst(Parent.Scan0, Parent.Stride, X, Y));
            }
            _copy.Dispose();
            IsDisposed = true;
        }
    }
}
