/*
 * Owns one block of unmanaged memory and reports its size to the garbage collector as memory
 * pressure. The block is freed by Dispose or, if Dispose is never called, by the finalizer.
 */
using System;
using System.Runtime.InteropServices;

namespace SysaLix.Imaging
{
    /// <summary>
    /// 一块非托管内存，释放时归还
    /// </summary>
    public sealed class HGlobalMemory : IDisposable
    {
        private IntPtr _pointer;

        public IntPtr Pointer => _pointer;
        public long Length { get; }
        public bool IsDisposed => _pointer == IntPtr.Zero;

        private HGlobalMemory(long length)
        {
            Length = length;
            // At least one byte is allocated and reported, and Free removes the same amount, so
            // the pressure calls balance even when length is 0.
            _pointer = Marshal.AllocHGlobal(new IntPtr(Math.Max(length, 1)));
            GC.AddMemoryPressure(Math.Max(length, 1));
        }

        public static HGlobalMemory Alloc(long length) => new HGlobalMemory(length);

        /// <summary>
        /// 全部置 0
        /// </summary>
        public unsafe void Clear()
        {
            byte* p = (byte*)_pointer.ToPointer();
            long left = Length;
            while (left > 0)
            {
                // A Span's length is an int, so larger blocks are cleared in chunks.
                int n = (int)Math.Min(left, int.MaxValue);
                new Span<byte>(p, n).Clear();
                p += n;
                left -= n;
            }
        }

        public void Dispose()
        {
            Free();
            GC.SuppressFinalize(this);
        }

        ~HGlobalMemory() => Free();

        private void Free()
        {
            // The atomic swap lets only one caller, Dispose or the finalizer, see the old pointer
            // and free it.
            var p = System.Threading.Interlocked.Exchange(ref _pointer, IntPtr.Zero);
            if (p == IntPtr.Zero) return;
            Marshal.FreeHGlobal(p);
            GC.RemoveMemoryPressure(Math.Max(Length, 1));
        }
    }
}
