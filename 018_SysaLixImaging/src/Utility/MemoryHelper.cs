/*
 * Wraps Buffer.MemoryCopy for copying between pointers, IntPtrs and unmanaged arrays, and adds
 * native zero-fill and allocation. The Unsafe variants pass count as both the copy length and the
 * destination size, so the size check in Buffer.MemoryCopy never rejects a copy. The CopyBytesTo
 * variants check the lengths first and return silently if the copy does not fit. All counts are in
 * bytes, even where the pointers are typed.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SysaLix.Imaging.Utility
{
    public static class MemoryHelper
    {
        #region RtlZeroMemory

        /// <summary>
        /// Resolved from Kernel32.dll, so UnsafeZeroMemory works only on Windows.
        /// </summary>
        [DllImport("Kernel32.dll")]
        private extern static void RtlZeroMemory(IntPtr dest, IntPtr size);

        #endregion

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static HGlobalMemory AllocHGlobal(long size)
        {
            return HGlobalMemory.Alloc(size);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe void UnsafeCopyBytes(byte* src, byte* dst, long count)
        {
            Buffer.MemoryCopy(src, dst, count, count);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe void UnsafeCopyBytesTo(this IntPtr src, byte* dst, long count)
        {
            Buffer.MemoryCopy(src.ToPointer(), dst, count, count);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe void UnsafeCopyBytesTo<T>(this T[] src, T* dst, long count)
            where T : unmanaged
        {
            // &src[0] throws on an empty array; fixed pins the array while the copy runs, and
            // count here is in bytes, not elements.
            fixed (void* pd = &src[0])
                Buffer.MemoryCopy(pd, dst, count, count);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe void UnsafeCopyBytesTo<T>(this T[] src, T* dst)
            where T : unmanaged
        {
            // Copies the whole array as Length * sizeof(T) bytes; 10 ints give 40 bytes.
            fixed (void* pd = &src[0])
                Buffer.MemoryCopy(pd, dst, (long)src.Length * sizeof(T), (long)src.Length * sizeof(T));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe void CopyBytesTo(this IntPtr src, long srcLength, byte* dst, long dstLength, long bytesToCopy)
        {
            // If bytesToCopy exceeds either length, nothing is copied and no error is raised.
            if (bytesToCopy > srcLength || bytesToCopy > dstLength)
                return;
            Buffer.MemoryCopy(src.ToPointer(), dst, bytesToCopy, bytesToCopy);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe void CopyBytesTo<T>(this T[] src, T* dst, long dstLength, long bytesToCopy)
            where T : unmanaged
        {
            if (bytesToCopy > (long)src.Length * sizeof(T) || bytesToCopy > dstLength)
                return;
            fixed (void* pd = &src[0])
                Buffer.MemoryCopy(pd, dst, bytesToCopy, bytesToCopy);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void UnsafeZeroMemory(IntPtr dest, long size)
        {
            // The size is passed as a pointer-sized IntPtr; in a 32-bit process, a size above
            // int.MaxValue makes the IntPtr constructor throw OverflowException.
            RtlZeroMemory(dest, new IntPtr(size));
        }
    }
}
