/*
 * Converts a rectangle of a gray bitmap whose pixels are Gray_16U, Gray_16S or Gray_32S into a
 * caller-supplied destination of another pixel format. It works one row at a time. Each method
 * reserves a stack buffer big enough for one full source row and has the source copy row srcRect.Y
 * + i into it from column srcRect.X. It then finds the matching destination row from target's
 * Scan0, Stride, X and Y and converts each pixel into it with DefaultPixelConverter.Instance. The
 * methods are static and keep no state of their own. Each run's only shared object is the
 * converter singleton.
 */
using System;
using System.Runtime.CompilerServices;

using SysaLix.Imaging.Converters;

namespace SysaLix.Imaging
{
    using T_Gray_16U = Gray_16U;
    using T_Gray_16S = Gray_16S;
    using T_Gray_32S = Gray_32S;
    using T_Gray_32F = Gray_32F;
    using T_RGB_8U = RGB_8U;
    using T_RGB_16U = RGB_16U;
    using T_BGR_8U = BGR_8U;
    using T_BGR_16U = BGR_16U;
    using T_ARGB_8U = ARGB_8U;
    using T_ARGB_16U = ARGB_16U;
    using T_BGRA_8U = BGRA_8U;
    using T_BGRA_16U = BGRA_16U;

    using T_Gray_8U = Gray_8U;
    using T_Gray_8S = Gray_8S;

    /// <summary>
    /// 默认位图数据转换器
    /// </summary>
    public partial class DefaultBitmapDataConverter : IBitmapDataConverter
    {
        
        // ********* Convert_Gray_16U   ********
        
        // Convert_Gray_16U   -> Gray_16S
        private static unsafe void Convert_Gray_16U_Gray_16S(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            // The buffer is sized from the full source width rather than from srcRect.Width.
            // upLine's srcRect.Width elements therefore fit inside it whenever srcRect.Width does
            // not exceed source.Width.
            int srcStride = source.PixelFormat.GetStride( source.Width, true );
            // The stackalloc sits outside the row loop on purpose. Stack memory from stackalloc is
            // released only when the method returns, so allocating once per row would grow the
            // stack Height times. Instead, this one buffer is overwritten for every row.
            byte* pLine = stackalloc byte[ srcStride ];
            CopyDst srcLine = new CopyDst( pLine, srcStride );
            int dstPixSize = dstFormat.BytesPerPixel;
            // upLine is built once and never rebuilt, because it views the same stack bytes that
            // each CopyLinePixelsTo call refills. Element k is treated as source column srcRect.X
            // + k, which relies on the copy placing column srcRect.X at the buffer's start.
            var upLine = new Span<Gray_16U>( srcLine.Scan0.ToPointer(), srcRect.Width );    // 上位向下位拷贝，指针必须使用upLine
            // Each row must be read before it is converted. If the inner loop ran first, it would
            // write the previous row's pixels again. With a srcRect.Height of 0 nothing is read or
            // written, but the stack buffer is still reserved.
            for ( int i = 0; i < srcRect.Height; i++ )
            {
                // 读取源像素行
                source.CopyLinePixelsTo( srcLine.Scan0, srcRect.Y + i, srcRect.X );
                
                // 拷贝行数据
                var dstLine = new Span<Gray_16S>( (void*)( (byte*)target.Scan0.ToPointer() + (long)target.Stride * ( target.Y + i ) + target.X * dstPixSize ), srcRect.Width );
                
                // 逐像素转换
                for ( int k = 0; k < srcRect.Width; k++ )
                    DefaultPixelConverter.Instance.Convert( ref upLine[ k ], ref dstLine[ k ] );
            }
        }
        
        // Convert_Gray_16U   -> Gray_32S
        private static unsafe void Convert_Gray_16U_Gray_32S(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int srcStride = source.PixelFormat.GetStride( source.Width, true );
            byte* pLine = stackalloc byte[ srcStride ];
            CopyDst srcLine = new CopyDst( pLine, srcStride );
            // dstPixSize comes from dstFormat, while the destination span steps by the size of the
            // Gray_32S struct. The two must agree, or the column offset target.X * dstPixSize
            // would start rows off the pixel grid that the span walks.
            int dstPixSize = dstFormat.BytesPerPixel;
            var upLine = new Span<Gray_16U>( srcLine.Scan0.ToPointer(), srcRect.Width );    // 上位向下位拷贝，指针必须使用upLine
            // Destination row i starts at Scan0 + Stride * (target.Y + i) + target.X * dstPixSize.
            // For example, Stride 2048, target.Y 4, i 1, target.X 3 and 4 bytes per pixel give
            // 2048 * 5 + 12 = 10252 bytes. The Stride product is widened to long so large targets
            // do not overflow int.
            for ( int i = 0; i < srcRect.Height; i++ )
            {
                // 读取源像素行
                source.CopyLinePixelsTo( srcLine.Scan0, srcRect.Y + i, srcRect.X );
                
                // 拷贝行数据
                var dstLine = new Span<Gray_32S>( (void*)( (byte*)target.Scan0.ToPointer() + (long)target.Stride * ( target.Y + i ) + target.X * dstPixSize ), srcRect.Width );
                
                // 逐像素转换
                for ( int k = 0; k < srcRect.Width; k++ )
                    DefaultPixelConverter.Instance.Convert( ref upLine[ k ], ref dstLine[ k ] );
            }
        }
        
        // Convert_Gray_16U   -> Gray_32F
        private static unsafe void Convert_Gray_16U_Gray_32F(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            // Only the first srcRect.Width pixels of this row-sized buffer are ever read. The rest
            // of the space just lets the source write a whole row.
            int srcStride = source.PixelFormat.GetStride( source.Width, true );
            byte* pLine = stackalloc byte[ srcStride ];
            CopyDst srcLine = new CopyDst( pLine, srcStride );
            int dstPixSize = dstFormat.BytesPerPixel;
            // The Convert call in the inner loop is an overload chosen at compile time from the
            // two ref argument types, here Gray_16U and Gray_32F. Changing either span's element
            // type changes which conversion runs.
            var upLine = new Span<Gray_16U>( srcLine.Scan0.ToPointer(), srcRect.Width );    // 上位向下位拷贝，指针必须使用upLine
            // Source row srcRect.Y + i goes to destination row target.Y + i, so the rectangle
            // keeps its shape but may move. With srcRect at (10, 20) and target at (0, 0), source
            // row 20 becomes destination row 0.
            for ( int i = 0; i < srcRect.Height; i++ )
            {
                // 读取源像素行
                source.CopyLinePixelsTo( srcLine.Scan0, srcRect.Y + i, srcRect.X );
                
                // 拷贝行数据
                var dstLine = new Span<Gray_32F>( (void*)( (byte*)target.Scan0.ToPointer() + (long)target.Stride * ( target.Y + i ) + target.X * dstPixSize ), srcRect.Width );
                
                // 逐像素转换
                for ( int k = 0; k < srcRect.Width; k++ )
                    DefaultPixelConverter.Instance.Convert( ref upLine[ k ], ref dstLine[ k ] );
            }
        }
        
        // Convert_Gray_16U   -> RGB_8U
        private static unsafe void Convert_Gray_16U_RGB_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int srcStride = source.PixelFormat.GetStride( source.Width, true );
            byte* pLine = stackalloc byte[ srcStride ];
            CopyDst srcLine = new CopyDst( pLine, srcStride );
            // For an RGB_8U target, this must equal the byte size of the RGB_8U struct. If it is
            // 3, a target.X of 7 shifts every destination row start by 21 bytes.
            int dstPixSize = dstFormat.BytesPerPixel;
            var upLine = new Span<Gray_16U>( srcLine.Scan0.ToPointer(), srcRect.Width );    // 上位向下位拷贝，指针必须使用upLine
            // A srcRect.Width of 0 leaves both spans empty and skips the inner loop.
            // CopyLinePixelsTo is still called once for each row.
            for ( int i = 0; i < srcRect.Height; i++ )
            {
                // 读取源像素行
                source.CopyLinePixelsTo( srcLine.Scan0, srcRect.Y + i, srcRect.X );
                
                // 拷贝行数据
                var dstLine = new Span<RGB_8U>( (void*)( (byte*)target.Scan0.ToPointer() + (long)target.Stride * ( target.Y + i ) + target.X * dstPixSize ), srcRect.Width );
                
                // 逐像素转换
                for ( int k = 0; k < srcRect.Width; k++ )
                    DefaultPixelConverter.Instance.Convert( ref upLine[ k ], ref dstLine[ k ] );
            }
        }
        
        // Convert_Gray_16U   -> RGB_16U
        private static unsafe void Convert_Gray_16U_RGB_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            // srcStride is computed from source.PixelFormat, not from dstFormat. The source buffer
            // and the destination rows have unrelated sizes, and only the destination layout is
            // described by target.Stride.
            int srcStride = source.PixelFormat.GetStride( source.Width, true );
            byte* pLine = stackalloc byte[ srcStride ];
            CopyDst srcLine = new CopyDst( pLine, srcStride );
            int dstPixSize = dstFormat.BytesPerPixel;
            var upLine = new Span<Gray_16U>( srcLine.Scan0.ToPointer(), srcRect.Width );    // 上位向下位拷贝，指针必须使用upLine
            // Pixels are converted one at a time by reference, straight into target memory, with
            // no intermediate destination buffer. If a call throws part-way, the rows already done
            // stay converted.
            for ( int i = 0; i < srcRect.Height; i++ )
            {
                // 读取源像素行
                source.CopyLinePixelsTo( srcLine.Scan0, srcRect.Y + i, srcRect.X );
                
                // 拷贝行数据
                var dstLine = new Span<RGB_16U>( (void*)( (byte*)target.Scan0.ToPointer() + (long)target.Stride * ( target.Y + i ) + target.X * dstPixSize ), srcRect.Width );
                
                // 逐像素转换
                for ( int k = 0; k < srcRect.Width; k++ )
                    DefaultPixelConverter.Instance.Convert( ref upLine[ k ], ref dstLine[ k ] );
            }
        }
        
        // Convert_Gray_16U   -> BGR_8U
        private static unsafe void Convert_Gray_16U_BGR_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int srcStride = source.PixelFormat.GetStride( source.Width, true );
            byte* pLine = stackalloc byte[ srcStride ];
            CopyDst srcLine = new CopyDst( pLine, srcStride );
            // dstPixSize is the only per-format number used for destination addressing. The BGR_8U
            // type only sets the span's element size and which Convert overload is picked.
            int dstPixSize = dstFormat.BytesPerPixel;
            var upLine = new Span<Gray_16U>( srcLine.Scan0.ToPointer(), srcRect.Width );    // 上位向下位拷贝，指针必须使用upLine
            // srcRect.Height rows of srcRect.Width pixels are written from (target.X, target.Y)
            // onward. The caller must supply a target with at least that area, because the
            // destination span is made from a raw pointer.
            for ( int i = 0; i < srcRect.Height; i++ )
            {
                // 读取源像素行
                source.CopyLinePixelsTo( srcLine.Scan0, srcRect.Y + i, srcRect.X );
                
                // 拷贝行数据
                var dstLine = new Span<BGR_8U>( (void*)( (byte*)target.Scan0.ToPointer() + (long)target.Stride * ( target.Y + i ) + target.X * dstPixSize ), srcRect.Width );
                
                // 逐像素转换
                for ( int k = 0; k < srcRect.Width; k++ )
                    DefaultPixelConverter.Instance.Convert( ref upLine[ k ], ref dstLine[ k ] );
            }
        }
        
        // Convert_Gray_16U   -> BGR_16U
        private static unsafe void Convert_Gray_16U_BGR_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int srcStride = source.PixelFormat.GetStride( source.Width, true );
            byte* pLine = stackalloc byte[ srcStride ];
            // srcLine wraps the stack pointer as a CopyDst so its Scan0 can be handed to
            // CopyLinePixelsTo and turned back into a pointer for upLine. Its stride is the
            // buffer's length.
            CopyDst srcLine = new CopyDst( pLine, srcStride );
            int dstPixSize = dstFormat.BytesPerPixel;
            var upLine = new Span<Gray_16U>( srcLine.Scan0.ToPointer(), srcRect.Width );    // 上位向下位拷贝，指针必须使用upLine
            // Example: srcRect at (0, 5) with width 100 and height 3 reads source rows 5, 6 and 7.
            // It writes target rows target.Y through target.Y + 2, 100 pixels each.
            for ( int i = 0; i < srcRect.Height; i++ )
            {
                // 读取源像素行
                source.CopyLinePixelsTo( srcLine.Scan0, srcRect.Y + i, srcRect.X );
                
                // 拷贝行数据
                var dstLine = new Span<BGR_16U>( (void*)( (byte*)target.Scan0.ToPointer() + (long)target.Stride * ( target.Y + i ) + target.X * dstPixSize ), srcRect.Width );
                
                // 逐像素转换
                for ( int k = 0; k < srcRect.Width; k++ )
                    DefaultPixelConverter.Instance.Convert( ref upLine[ k ], ref dstLine[ k ] );
            }
        }
        
        // Convert_Gray_16U   -> ARGB_8U
        private static unsafe void Convert_Gray_16U_ARGB_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int srcStride = source.PixelFormat.GetStride( source.Width, true );
            byte* pLine = stackalloc byte[ srcStride ];
            CopyDst srcLine = new CopyDst( pLine, srcStride );
            // With 4 bytes per pixel, target.Stride 1600, target.Y 0, target.X 10 and i 2, row i
            // starts 1600 * 2 + 40 = 3240 bytes after Scan0.
            int dstPixSize = dstFormat.BytesPerPixel;
            var upLine = new Span<Gray_16U>( srcLine.Scan0.ToPointer(), srcRect.Width );    // 上位向下位拷贝，指针必须使用upLine
            // The loop sets no channel itself. Every ARGB_8U field, alpha included, gets whatever
            // the Gray_16U to ARGB_8U Convert overload writes.
            for ( int i = 0; i < srcRect.Height; i++ )
            {
                // 读取源像素行
                source.CopyLinePixelsTo( srcLine.Scan0, srcRect.Y + i, srcRect.X );
                
                // 拷贝行数据
                var dstLine = new Span<ARGB_8U>( (void*)( (byte*)target.Scan0.ToPointer() + (long)target.Stride * ( target.Y + i ) + target.X * dstPixSize ), srcRect.Width );
                
                // 逐像素转换
                for ( int k = 0; k < srcRect.Width; k++ )
                    DefaultPixelConverter.Instance.Convert( ref upLine[ k ], ref dstLine[ k ] );
            }
        }
        
        // Convert_Gray_16U   -> ARGB_16U
        private static unsafe void Convert_Gray_16U_ARGB_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int srcStride = source.PixelFormat.GetStride( source.Width, true );
            byte* pLine = stackalloc byte[ srcStride ];
            CopyDst srcLine = new CopyDst( pLine, srcStride );
            // For a 16-bit-per-channel ARGB target, dstPixSize is normally larger than for
            // ARGB_8U. It is still taken from dstFormat, not from the struct, so the two must be
            // kept consistent.
            int dstPixSize = dstFormat.BytesPerPixel;
            var upLine = new Span<Gray_16U>( srcLine.Scan0.ToPointer(), srcRect.Width );    // 上位向下位拷贝，指针必须使用upLine
            // Every Convert call gets one source pixel and one destination pixel. No pixel reads
            // its neighbours, so the order of columns in the inner loop does not affect the
            // result.
            for ( int i = 0; i < srcRect.Height; i++ )
            {
                // 读取源像素行
                source.CopyLinePixelsTo( srcLine.Scan0, srcRect.Y + i, srcRect.X );
                
                // 拷贝行数据
                var dstLine = new Span<ARGB_16U>( (void*)( (byte*)target.Scan0.ToPointer() + (long)target.Stride * ( target.Y + i ) + target.X * dstPixSize ), srcRect.Width );
                
                // 逐像素转换
                for ( int k = 0; k < srcRect.Width; k++ )
                    DefaultPixelConverter.Instance.Convert( ref upLine[ k ], ref dstLine[ k ] );
            }
        }
        
        // Convert_Gray_16U   -> BGRA_8U
        private static unsafe void Convert_Gray_16U_BGRA_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int srcStride = source.PixelFormat.GetStride( source.Width, true );
            byte* pLine = stackalloc byte[ srcStride ];
            CopyDst srcLine = new CopyDst( pLine, srcStride );
            // The destination address is rebuilt inside the loop for each row from target.Y + i.
            // Rows do not have to be contiguous; any padding between them, as given by
            // target.Stride, is skipped.
            int dstPixSize = dstFormat.BytesPerPixel;
            var upLine = new Span<Gray_16U>( srcLine.Scan0.ToPointer(), srcRect.Width );    // 上位向下位拷贝，指针必须使用upLine
            // As with ARGB_8U, alpha in the BGRA_8U result comes only from the Convert overload,
            // since this loop copies no bytes directly.
            for ( int i = 0; i < srcRect.Height; i++ )
            {
                // 读取源像素行
                source.CopyLinePixelsTo( srcLine.Scan0, srcRect.Y + i, srcRect.X );
                
                // 拷贝行数据
                var dstLine = new Span<BGRA_8U>( (void*)( (byte*)target.Scan0.ToPointer() + (long)target.Stride * ( target.Y + i ) + target.X * dstPixSize ), srcRect.Width );
                
                // 逐像素转换
                for ( int k = 0; k < srcRect.Width; k++ )
                    DefaultPixelConverter.Instance.Convert( ref upLine[ k ], ref dstLine[ k ] );
            }
        }
        
        // Convert_Gray_16U   -> BGRA_16U
        private static unsafe void Convert_Gray_16U_BGRA_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int srcStride = source.PixelFormat.GetStride( source.Width, true );
            byte* pLine = stackalloc byte[ srcStride ];
            // The CopyDst for the source buffer is only a carrier for the stack pointer. Row
            // addressing in the loop uses target alone, never srcLine's stride.
            CopyDst srcLine = new CopyDst( pLine, srcStride );
            int dstPixSize = dstFormat.BytesPerPixel;
            var upLine = new Span<Gray_16U>( srcLine.Scan0.ToPointer(), srcRect.Width );    // 上位向下位拷贝，指针必须使用upLine
            // Each destination row span has exactly srcRect.Width elements. A stride of
            // target.Stride bytes leaves any extra bytes at the end of a target row untouched.
            for ( int i = 0; i < srcRect.Height; i++ )
            {
                // 读取源像素行
                source.CopyLinePixelsTo( srcLine.Scan0, srcRect.Y + i, srcRect.X );
                
                // 拷贝行数据
                var dstLine = new Span<BGRA_16U>( (void*)( (byte*)target.Scan0.ToPointer() + (long)target.Stride * ( target.Y + i ) + target.X * dstPixSize ), srcRect.Width );
                
                // 逐像素转换
                for ( int k = 0; k < srcRect.Width; k++ )
                    DefaultPixelConverter.Instance.Convert( ref upLine[ k ], ref dstLine[ k ] );
            }
        }
        
        // ********* Convert_Gray_16S   ********
        
        // Convert_Gray_16S   -> Gray_8U
        private static unsafe void Convert_Gray_16S_Gray_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            // Signed conversions start here. The buffer setup is the same, but the span below
            // reads the copied bytes as Gray_16S, so negative source values reach Convert as
            // negatives.
            int srcStride = source.PixelFormat.GetStride( source.Width, true );
            byte* pLine = stackalloc byte[ srcStride ];
            CopyDst srcLine = new CopyDst( pLine, srcStride );
            int dstPixSize = dstFormat.BytesPerPixel;
            // The buffer bytes are viewed as Gray_16S. How a signed value is mapped into Gray_8U's
            // range is decided inside the Convert overload, not here.
            var upLine = new Span<Gray_16S>( srcLine.Scan0.ToPointer(), srcRect.Width );    // 上位向下位拷贝，指针必须使用upLine
            // Rows are independent: each one is copied, converted and left behind before the next
            // read overwrites the same stack buffer.
            for ( int i = 0; i < srcRect.Height; i++ )
            {
                // 读取源像素行
                source.CopyLinePixelsTo( srcLine.Scan0, srcRect.Y + i, srcRect.X );
                
                // 拷贝行数据
                var dstLine = new Span<Gray_8U>( (void*)( (byte*)target.Scan0.ToPointer() + (long)target.Stride * ( target.Y + i ) + target.X * dstPixSize ), srcRect.Width );
                
                // 逐像素转换
                for ( int k = 0; k < srcRect.Width; k++ )
                    DefaultPixelConverter.Instance.Convert( ref upLine[ k ], ref dstLine[ k ] );
            }
        }
        
        // Convert_Gray_16S   -> Gray_8S
        private static unsafe void Convert_Gray_16S_Gray_8S(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int srcStride = source.PixelFormat.GetStride( source.Width, true );
            byte* pLine = stackalloc byte[ srcStride ];
            CopyDst srcLine = new CopyDst( pLine, srcStride );
            // Converting to Gray_8S narrows the element size, so dstPixSize here is normally
            // smaller than the source pixel size. Source and destination row offsets are computed
            // separately for that reason.
            int dstPixSize = dstFormat.BytesPerPixel;
            var upLine = new Span<Gray_16S>( srcLine.Scan0.ToPointer(), srcRect.Width );    // 上位向下位拷贝，指针必须使用upLine
            // Source row srcRect.Y + i feeds destination row target.Y + i. For example, with
            // srcRect.Y 8 and target.Y 2, the third iteration (i 2) reads row 10 and writes row 4.
            for ( int i = 0; i < srcRect.Height; i++ )
            {
                // 读取源像素行
                source.CopyLinePixelsTo( srcLine.Scan0, srcRect.Y + i, srcRect.X );
                
                // 拷贝行数据
                var dstLine = new Span<Gray_8S>( (void*)( (byte*)target.Scan0.ToPointer() + (long)target.Stride * ( target.Y + i ) + target.X * dstPixSize ), srcRect.Width );
                
                // 逐像素转换
                for ( int k = 0; k < srcRect.Width; k++ )
                    DefaultPixelConverter.Instance.Convert( ref upLine[ k ], ref dstLine[ k ] );
            }
        }
        
        // Convert_Gray_16S   -> Gray_16U
        private static unsafe void Convert_Gray_16S_Gray_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int srcStride = source.PixelFormat.GetStride( source.Width, true );
            byte* pLine = stackalloc byte[ srcStride ];
            // As in every method here, srcLine's pointer lives on the stack. upLine must not be
            // kept or used after the method returns.
            CopyDst srcLine = new CopyDst( pLine, srcStride );
            int dstPixSize = dstFormat.BytesPerPixel;
            var upLine = new Span<Gray_16S>( srcLine.Scan0.ToPointer(), srcRect.Width );    // 上位向下位拷贝，指针必须使用upLine
            // The range change from signed to unsigned 16-bit is handled entirely by the Gray_16S
            // to Gray_16U Convert overload. The loop only pairs pixels up by index k.
            for ( int i = 0; i < srcRect.Height; i++ )
            {
                // 读取源像素行
                source.CopyLinePixelsTo( srcLine.Scan0, srcRect.Y + i, srcRect.X );
                
                // 拷贝行数据
                var dstLine = new Span<Gray_16U>( (void*)( (byte*)target.Scan0.ToPointer() + (long)target.Stride * ( target.Y + i ) + target.X * dstPixSize ), srcRect.Width );
                
                // 逐像素转换
                for ( int k = 0; k < srcRect.Width; k++ )
                    DefaultPixelConverter.Instance.Convert( ref upLine[ k ], ref dstLine[ k ] );
            }
        }
        
        // Convert_Gray_16S   -> Gray_32S
        private static unsafe void Convert_Gray_16S_Gray_32S(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int srcStride = source.PixelFormat.GetStride( source.Width, true );
            byte* pLine = stackalloc byte[ srcStride ];
            CopyDst srcLine = new CopyDst( pLine, srcStride );
            // dstPixSize must match the Gray_32S struct size. If target.X is 5 and that size is 4,
            // each row starts 20 bytes into its line.
            int dstPixSize = dstFormat.BytesPerPixel;
            var upLine = new Span<Gray_16S>( srcLine.Scan0.ToPointer(), srcRect.Width );    // 上位向下位拷贝，指针必须使用upLine
            // Widening to Gray_32S writes more bytes per pixel than are read. The destination row
            // therefore spans more memory than the source buffer slice being read.
            for ( int i = 0; i < srcRect.Height; i++ )
            {
                // 读取源像素行
                source.CopyLinePixelsTo( srcLine.Scan0, srcRect.Y + i, srcRect.X );
                
                // 拷贝行数据
                var dstLine = new Span<Gray_32S>( (void*)( (byte*)target.Scan0.ToPointer() + (long)target.Stride * ( target.Y + i ) + target.X * dstPixSize ), srcRect.Width );
                
                // 逐像素转换
                for ( int k = 0; k < srcRect.Width; k++ )
                    DefaultPixelConverter.Instance.Convert( ref upLine[ k ], ref dstLine[ k ] );
            }
        }
        
        // Convert_Gray_16S   -> Gray_32F
        private static unsafe void Convert_Gray_16S_Gray_32F(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int srcStride = source.PixelFormat.GetStride( source.Width, true );
            byte* pLine = stackalloc byte[ srcStride ];
            CopyDst srcLine = new CopyDst( pLine, srcStride );
            // Gray_32F output gets whatever value the Convert overload produces. Any scaling or
            // plain numeric copy happens there, since this loop does no arithmetic on pixel
            // values.
            int dstPixSize = dstFormat.BytesPerPixel;
            var upLine = new Span<Gray_16S>( srcLine.Scan0.ToPointer(), srcRect.Width );    // 上位向下位拷贝，指针必须使用upLine
            // The (long) cast on target.Stride keeps Stride * (target.Y + i) in 64 bits. A Stride
            // of 65536 at row 40000 gives 2621440000, which is beyond int's range.
            for ( int i = 0; i < srcRect.Height; i++ )
            {
                // 读取源像素行
                source.CopyLinePixelsTo( srcLine.Scan0, srcRect.Y + i, srcRect.X );
                
                // 拷贝行数据
                var dstLine = new Span<Gray_32F>( (void*)( (byte*)target.Scan0.ToPointer() + (long)target.Stride * ( target.Y + i ) + target.X * dstPixSize ), srcRect.Width );
                
                // 逐像素转换
                for ( int k = 0; k < srcRect.Width; k++ )
                    DefaultPixelConverter.Instance.Convert( ref upLine[ k ], ref dstLine[ k ] );
            }
        }
        
        // Convert_Gray_16S   -> RGB_8U
        private static unsafe void Convert_Gray_16S_RGB_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int srcStride = source.PixelFormat.GetStride( source.Width, true );
            byte* pLine = stackalloc byte[ srcStride ];
            CopyDst srcLine = new CopyDst( pLine, srcStride );
            // Converting to RGB_8U writes several channels from one gray value. dstPixSize
            // therefore exceeds the gray source size, and the column offset target.X * dstPixSize
            // grows to match.
            int dstPixSize = dstFormat.BytesPerPixel;
            var upLine = new Span<Gray_16S>( srcLine.Scan0.ToPointer(), srcRect.Width );    // 上位向下位拷贝，指针必须使用upLine
            // The loop reads srcRect.Width pixels per row starting at source column srcRect.X. A
            // rectangle at X 50 with width 20 covers source columns 50 through 69.
            for ( int i = 0; i < srcRect.Height; i++ )
            {
                // 读取源像素行
                source.CopyLinePixelsTo( srcLine.Scan0, srcRect.Y + i, srcRect.X );
                
                // 拷贝行数据
                var dstLine = new Span<RGB_8U>( (void*)( (byte*)target.Scan0.ToPointer() + (long)target.Stride * ( target.Y + i ) + target.X * dstPixSize ), srcRect.Width );
                
                // 逐像素转换
                for ( int k = 0; k < srcRect.Width; k++ )
                    DefaultPixelConverter.Instance.Convert( ref upLine[ k ], ref dstLine[ k ] );
            }
        }
        
        // Convert_Gray_16S   -> RGB_16U
        private static unsafe void Convert_Gray_16S_RGB_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int srcStride = source.PixelFormat.GetStride( source.Width, true );
            byte* pLine = stackalloc byte[ srcStride ];
            CopyDst srcLine = new CopyDst( pLine, srcStride );
            // The destination span is sized in RGB_16U elements, not bytes. srcRect.Width 100
            // covers 100 pixels whatever the per-pixel byte count is.
            int dstPixSize = dstFormat.BytesPerPixel;
            var upLine = new Span<Gray_16S>( srcLine.Scan0.ToPointer(), srcRect.Width );    // 上位向下位拷贝，指针必须使用upLine
            // Each row is read first, then converted. Swapping these steps would convert stale
            // data left from the previous row, or the uninitialised stack buffer on the first row.
            for ( int i = 0; i < srcRect.Height; i++ )
            {
                // 读取源像素行
                source.CopyLinePixelsTo( srcLine.Scan0, srcRect.Y + i, srcRect.X );
                
                // 拷贝行数据
                var dstLine = new Span<RGB_16U>( (void*)( (byte*)target.Scan0.ToPointer() + (long)target.Stride * ( target.Y + i ) + target.X * dstPixSize ), srcRect.Width );
                
                // 逐像素转换
                for ( int k = 0; k < srcRect.Width; k++ )
                    DefaultPixelConverter.Instance.Convert( ref upLine[ k ], ref dstLine[ k ] );
            }
        }
        
        // Convert_Gray_16S   -> BGR_8U
        private static unsafe void Convert_Gray_16S_BGR_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int srcStride = source.PixelFormat.GetStride( source.Width, true );
            byte* pLine = stackalloc byte[ srcStride ];
            CopyDst srcLine = new CopyDst( pLine, srcStride );
            // The column offset target.X * dstPixSize stays in int. Only the row term is widened
            // to long before the two are added.
            int dstPixSize = dstFormat.BytesPerPixel;
            var upLine = new Span<Gray_16S>( srcLine.Scan0.ToPointer(), srcRect.Width );    // 上位向下位拷贝，指针必须使用upLine
            // Example: srcRect height 4 from Y 0 fills destination rows target.Y through target.Y
            // + 3 with BGR_8U pixels built from the signed gray values.
            for ( int i = 0; i < srcRect.Height; i++ )
            {
                // 读取源像素行
                source.CopyLinePixelsTo( srcLine.Scan0, srcRect.Y + i, srcRect.X );
                
                // 拷贝行数据
                var dstLine = new Span<BGR_8U>( (void*)( (byte*)target.Scan0.ToPointer() + (long)target.Stride * ( target.Y + i ) + target.X * dstPixSize ), srcRect.Width );
                
                // 逐像素转换
                for ( int k = 0; k < srcRect.Width; k++ )
                    DefaultPixelConverter.Instance.Convert( ref upLine[ k ], ref dstLine[ k ] );
            }
        }
        
        // Convert_Gray_16S   -> BGR_16U
        private static unsafe void Convert_Gray_16S_BGR_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int srcStride = source.PixelFormat.GetStride( source.Width, true );
            byte* pLine = stackalloc byte[ srcStride ];
            CopyDst srcLine = new CopyDst( pLine, srcStride );
            // For BGR_16U, dstFormat.BytesPerPixel must equal the struct's size. Otherwise
            // target.X would place the first pixel somewhere other than where span index 0 points.
            int dstPixSize = dstFormat.BytesPerPixel;
            var upLine = new Span<Gray_16S>( srcLine.Scan0.ToPointer(), srcRect.Width );    // 上位向下位拷贝，指针必须使用upLine
            // The inner loop walks both spans with the same index k. Source column srcRect.X + k
            // always lands in destination column target.X + k.
            for ( int i = 0; i < srcRect.Height; i++ )
            {
                // 读取源像素行
                source.CopyLinePixelsTo( srcLine.Scan0, srcRect.Y + i, srcRect.X );
                
                // 拷贝行数据
                var dstLine = new Span<BGR_16U>( (void*)( (byte*)target.Scan0.ToPointer() + (long)target.Stride * ( target.Y + i ) + target.X * dstPixSize ), srcRect.Width );
                
                // 逐像素转换
                for ( int k = 0; k < srcRect.Width; k++ )
                    DefaultPixelConverter.Instance.Convert( ref upLine[ k ], ref dstLine[ k ] );
            }
        }
        
        // Convert_Gray_16S   -> ARGB_8U
        private static unsafe void Convert_Gray_16S_ARGB_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int srcStride = source.PixelFormat.GetStride( source.Width, true );
            byte* pLine = stackalloc byte[ srcStride ];
            CopyDst srcLine = new CopyDst( pLine, srcStride );
            // With 4 bytes per pixel and target.X 2, every ARGB_8U destination row begins 8 bytes
            // after the start of its line.
            int dstPixSize = dstFormat.BytesPerPixel;
            var upLine = new Span<Gray_16S>( srcLine.Scan0.ToPointer(), srcRect.Width );    // 上位向下位拷贝，指针必须使用upLine
            // Every ARGB_8U field, alpha included, is set by the Gray_16S to ARGB_8U Convert
            // overload. No byte of the destination is written by this method directly.
            for ( int i = 0; i < srcRect.Height; i++ )
            {
                // 读取源像素行
                source.CopyLinePixelsTo( srcLine.Scan0, srcRect.Y + i, srcRect.X );
                
                // 拷贝行数据
                var dstLine = new Span<ARGB_8U>( (void*)( (byte*)target.Scan0.ToPointer() + (long)target.Stride * ( target.Y + i ) + target.X * dstPixSize ), srcRect.Width );
                
                // 逐像素转换
                for ( int k = 0; k < srcRect.Width; k++ )
                    DefaultPixelConverter.Instance.Convert( ref upLine[ k ], ref dstLine[ k ] );
            }
        }
        
        // Convert_Gray_16S   -> ARGB_16U
        private static unsafe void Convert_Gray_16S_ARGB_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int srcStride = source.PixelFormat.GetStride( source.Width, true );
            byte* pLine = stackalloc byte[ srcStride ];
            CopyDst srcLine = new CopyDst( pLine, srcStride );
            // dstPixSize comes from dstFormat and is applied only once per row, for the target.X
            // offset. The span handles stepping between pixels after that.
            int dstPixSize = dstFormat.BytesPerPixel;
            var upLine = new Span<Gray_16S>( srcLine.Scan0.ToPointer(), srcRect.Width );    // 上位向下位拷贝，指针必须使用upLine
            // Height 0 runs no iteration and width 0 converts nothing. In both cases the target is
            // left unchanged.
            for ( int i = 0; i < srcRect.Height; i++ )
            {
                // 读取源像素行
                source.CopyLinePixelsTo( srcLine.Scan0, srcRect.Y + i, srcRect.X );
                
                // 拷贝行数据
                var dstLine = new Span<ARGB_16U>( (void*)( (byte*)target.Scan0.ToPointer() + (long)target.Stride * ( target.Y + i ) + target.X * dstPixSize ), srcRect.Width );
                
                // 逐像素转换
                for ( int k = 0; k < srcRect.Width; k++ )
                    DefaultPixelConverter.Instance.Convert( ref upLine[ k ], ref dstLine[ k ] );
            }
        }
        
        // Convert_Gray_16S   -> BGRA_8U
        private static unsafe void Convert_Gray_16S_BGRA_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int srcStride = source.PixelFormat.GetStride( source.Width, true );
            byte* pLine = stackalloc byte[ srcStride ];
            CopyDst srcLine = new CopyDst( pLine, srcStride );
            // Converting to BGRA_8U follows the same per-row layout. The destination format must
            // report the same byte size as the BGRA_8U struct for rows to line up.
            int dstPixSize = dstFormat.BytesPerPixel;
            var upLine = new Span<Gray_16S>( srcLine.Scan0.ToPointer(), srcRect.Width );    // 上位向下位拷贝，指针必须使用upLine
            // The per-row destination span is rebuilt on each iteration, because its starting
            // address depends on i through target.Y + i.
            for ( int i = 0; i < srcRect.Height; i++ )
            {
                // 读取源像素行
                source.CopyLinePixelsTo( srcLine.Scan0, srcRect.Y + i, srcRect.X );
                
                // 拷贝行数据
                var dstLine = new Span<BGRA_8U>( (void*)( (byte*)target.Scan0.ToPointer() + (long)target.Stride * ( target.Y + i ) + target.X * dstPixSize ), srcRect.Width );
                
                // 逐像素转换
                for ( int k = 0; k < srcRect.Width; k++ )
                    DefaultPixelConverter.Instance.Convert( ref upLine[ k ], ref dstLine[ k ] );
            }
        }
        
        // Convert_Gray_16S   -> BGRA_16U
        private static unsafe void Convert_Gray_16S_BGRA_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int srcStride = source.PixelFormat.GetStride( source.Width, true );
            byte* pLine = stackalloc byte[ srcStride ];
            CopyDst srcLine = new CopyDst( pLine, srcStride );
            // The source buffer is sized for a full Gray_16S row even though only srcRect.Width
            // pixels are converted. A narrow rectangle still reserves a full row of stack.
            int dstPixSize = dstFormat.BytesPerPixel;
            var upLine = new Span<Gray_16S>( srcLine.Scan0.ToPointer(), srcRect.Width );    // 上位向下位拷贝，指针必须使用upLine
            // Channel values in each BGRA_16U pixel, including alpha, come only from the matching
            // Convert overload, called once per pixel.
            for ( int i = 0; i < srcRect.Height; i++ )
            {
                // 读取源像素行
                source.CopyLinePixelsTo( srcLine.Scan0, srcRect.Y + i, srcRect.X );
                
                // 拷贝行数据
                var dstLine = new Span<BGRA_16U>( (void*)( (byte*)target.Scan0.ToPointer() + (long)target.Stride * ( target.Y + i ) + target.X * dstPixSize ), srcRect.Width );
                
                // 逐像素转换
                for ( int k = 0; k < srcRect.Width; k++ )
                    DefaultPixelConverter.Instance.Convert( ref upLine[ k ], ref dstLine[ k ] );
            }
        }
        
        // ********* Convert_Gray_32S   ********
        
        // Convert_Gray_32S   -> Gray_8U
        private static unsafe void Convert_Gray_32S_Gray_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            // Section for Gray_32S sources. srcStride here reflects the wider source pixels, so
            // the stack buffer is larger than for the 16-bit sources above for the same width.
            int srcStride = source.PixelFormat.GetStride( source.Width, true );
            byte* pLine = stackalloc byte[ srcStride ];
            CopyDst srcLine = new CopyDst( pLine, srcStride );
            int dstPixSize = dstFormat.BytesPerPixel;
            // The buffer is read as Gray_32S. How a 32-bit signed value is fitted into Gray_8U is
            // left to the Convert overload.
            var upLine = new Span<Gray_32S>( srcLine.Scan0.ToPointer(), srcRect.Width );    // 上位向下位拷贝，指针必须使用upLine
            // Each iteration fully finishes one row before the next CopyLinePixelsTo overwrites
            // the shared buffer. Nothing from an earlier row is kept.
            for ( int i = 0; i < srcRect.Height; i++ )
            {
                // 读取源像素行
                source.CopyLinePixelsTo( srcLine.Scan0, srcRect.Y + i, srcRect.X );
                
                // 拷贝行数据
                var dstLine = new Span<Gray_8U>( (void*)( (byte*)target.Scan0.ToPointer() + (long)target.Stride * ( target.Y + i ) + target.X * dstPixSize ), srcRect.Width );
                
                // 逐像素转换
                for ( int k = 0; k < srcRect.Width; k++ )
                    DefaultPixelConverter.Instance.Convert( ref upLine[ k ], ref dstLine[ k ] );
            }
        }
        
        // Convert_Gray_32S   -> Gray_8S
        private static unsafe void Convert_Gray_32S_Gray_8S(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int srcStride = source.PixelFormat.GetStride( source.Width, true );
            byte* pLine = stackalloc byte[ srcStride ];
            CopyDst srcLine = new CopyDst( pLine, srcStride );
            // Gray_8S is much narrower than Gray_32S, so a destination row occupies a fraction of
            // the bytes read from the source row.
            int dstPixSize = dstFormat.BytesPerPixel;
            var upLine = new Span<Gray_32S>( srcLine.Scan0.ToPointer(), srcRect.Width );    // 上位向下位拷贝，指针必须使用upLine
            // With srcRect at X 0, Y 3 and height 2, source rows 3 and 4 are converted into
            // destination rows target.Y and target.Y + 1.
            for ( int i = 0; i < srcRect.Height; i++ )
            {
                // 读取源像素行
                source.CopyLinePixelsTo( srcLine.Scan0, srcRect.Y + i, srcRect.X );
                
                // 拷贝行数据
                var dstLine = new Span<Gray_8S>( (void*)( (byte*)target.Scan0.ToPointer() + (long)target.Stride * ( target.Y + i ) + target.X * dstPixSize ), srcRect.Width );
                
                // 逐像素转换
                for ( int k = 0; k < srcRect.Width; k++ )
                    DefaultPixelConverter.Instance.Convert( ref upLine[ k ], ref dstLine[ k ] );
            }
        }
        
        // Convert_Gray_32S   -> Gray_16U
        private static unsafe void Convert_Gray_32S_Gray_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int srcStride = source.PixelFormat.GetStride( source.Width, true );
            byte* pLine = stackalloc byte[ srcStride ];
            CopyDst srcLine = new CopyDst( pLine, srcStride );
            // For Gray_16U targets, dstPixSize must equal that struct's size. If it is 2, a
            // target.X of 9 starts each row 18 bytes in.
            int dstPixSize = dstFormat.BytesPerPixel;
            var upLine = new Span<Gray_32S>( srcLine.Scan0.ToPointer(), srcRect.Width );    // 上位向下位拷贝，指针必须使用upLine
            // As in all these methods, the source and target are separate memory: the source is
            // read into the stack buffer before any destination pixel of that row is written.
            for ( int i = 0; i < srcRect.Height; i++ )
            {
                // 读取源像素行
                source.CopyLinePixelsTo( srcLine.Scan0, srcRect.Y + i, srcRect.X );
                
                // 拷贝行数据
                var dstLine = new Span<Gray_16U>( (void*)( (byte*)target.Scan0.ToPointer() + (long)target.Stride * ( target.Y + i ) + target.X * dstPixSize ), srcRect.Width );
                
                // 逐像素转换
                for ( int k = 0; k < srcRect.Width; k++ )
                    DefaultPixelConverter.Instance.Convert( ref upLine[ k ], ref dstLine[ k ] );
            }
        }
    }
}
