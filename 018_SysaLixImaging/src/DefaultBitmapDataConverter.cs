/*
 * Converts a rectangle of pixels from an IBitmapSource into memory the caller provides, in a
 * different pixel layout. Convert is the entry point. It casts the source's PixelFormat and the
 * requested dstFormat to KnownFormat, then uses two nested switches to pick one private routine
 * for that pair. Any pair it does not list raises NotSupportedException. A routine copies one
 * source line at a time into a stack buffer and then walks it pixel by pixel. It finds each
 * destination row from target's Scan0, Stride, X and Y and passes every pixel pair to
 * DefaultPixelConverter.Instance. Convert uses only static routines, so the shared Instance
 * carries no per-call state into it.
 */
using System;
using System.Text;
using SysaLix.Imaging.Converters;

namespace SysaLix.Imaging
{
    /// <summary>
    /// 缺省的 BitmapData 数据布局类型转换器，将一类布局的图像数据转换为另一类布局
    /// </summary>
    public partial class DefaultBitmapDataConverter : IBitmapDataConverter
    {
        /// <summary>
        /// 缺省的类型转换工作器实例
        /// </summary>
        public static readonly DefaultBitmapDataConverter Instance = new DefaultBitmapDataConverter ();

        /// <summary>
        /// 将从图像源上截取的区域的像素数据转换到指定的内存区域中
        /// </summary>
        /// <param name="source">源图像</param>
        /// <param name="srcRect">需要扫描的源图像区域，以源图像左上角为原点</param>
        /// <param name="target">写入图像数据的目标内存区域</param>
        /// <param name="dstFormat">写入图像数据的目标数据布局</param>
        public void Convert ( IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat )
        {
            // Dispatch happens in two levels: the outer switch picks the source layout and each
            // inner switch picks the destination. Adding a layout therefore means adding an outer
            // case, an entry in every inner switch and each matching routine. Fourteen source
            // layouts are listed. Each has thirteen destinations, one for every other listed
            // layout, which gives 182 routines. For example, a BGR_8U source asked for Gray_32F
            // runs Convert_BGR_8U_Gray_32F and returns at once. The reverse request runs
            // Convert_Gray_32F_BGR_8U, which is a separate routine.
            switch ( (KnownFormat)source.PixelFormat )
            {
            // Gray_8U has no Gray_8U destination case. Asking for the same layout leaves this case
            // through its break and ends in the NotSupportedException, so this method never
            // handles a plain same-layout copy.
            case KnownFormat.Gray_8U:
                // The destination is cast to KnownFormat in the same way as the source, so both
                // sides are compared by the KnownFormat value their PixelFormatInfo converts to.
                switch ( (KnownFormat)dstFormat )
                {
                case KnownFormat.Gray_8S:
                    // Every matched case returns straight after its routine, so no other code in
                    // Convert runs after a successful conversion.
                    Convert_Gray_8U_Gray_8S ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_16U:
                    Convert_Gray_8U_Gray_16U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_16S:
                    Convert_Gray_8U_Gray_16S ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_32S:
                    Convert_Gray_8U_Gray_32S ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_32F:
                    Convert_Gray_8U_Gray_32F ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.RGB_8U:
                    Convert_Gray_8U_RGB_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.RGB_16U:
                    Convert_Gray_8U_RGB_16U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.BGR_8U:
                    Convert_Gray_8U_BGR_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.BGR_16U:
                    Convert_Gray_8U_BGR_16U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.ARGB_8U:
                    Convert_Gray_8U_ARGB_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.ARGB_16U:
                    Convert_Gray_8U_ARGB_16U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.BGRA_8U:
                    Convert_Gray_8U_BGRA_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.BGRA_16U:
                    Convert_Gray_8U_BGRA_16U ( source, srcRect, target, dstFormat );
                    return;
                }
                // This break is reached only when no inner case matched. Leaving the outer switch
                // sends control to the throw that ends the method.
                break;

            // Gray_8S lists every other layout as a destination but not Gray_8S itself. All
            // fourteen source cases follow this pattern.
            case KnownFormat.Gray_8S:
                switch ( (KnownFormat)dstFormat )
                {
                case KnownFormat.Gray_8U:
                    Convert_Gray_8S_Gray_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_16U:
                    Convert_Gray_8S_Gray_16U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_16S:
                    Convert_Gray_8S_Gray_16S ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_32S:
                    Convert_Gray_8S_Gray_32S ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_32F:
                    Convert_Gray_8S_Gray_32F ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.RGB_8U:
                    Convert_Gray_8S_RGB_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.RGB_16U:
                    Convert_Gray_8S_RGB_16U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.BGR_8U:
                    Convert_Gray_8S_BGR_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.BGR_16U:
                    Convert_Gray_8S_BGR_16U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.ARGB_8U:
                    Convert_Gray_8S_ARGB_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.ARGB_16U:
                    Convert_Gray_8S_ARGB_16U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.BGRA_8U:
                    Convert_Gray_8S_BGRA_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.BGRA_16U:
                    Convert_Gray_8S_BGRA_16U ( source, srcRect, target, dstFormat );
                    return;
                }
                // As with every source case, an unmatched destination falls out here to the
                // NotSupportedException.
                break;

            // Gray_16U has its own routine for each of its thirteen targets. No conversion here is
            // chained through an intermediate layout, so each pair's behaviour lives entirely in
            // its own routine.
            case KnownFormat.Gray_16U:
                switch ( (KnownFormat)dstFormat )
                {
                case KnownFormat.Gray_8U:
                    Convert_Gray_16U_Gray_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_8S:
                    Convert_Gray_16U_Gray_8S ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_16S:
                    Convert_Gray_16U_Gray_16S ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_32S:
                    Convert_Gray_16U_Gray_32S ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_32F:
                    Convert_Gray_16U_Gray_32F ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.RGB_8U:
                    Convert_Gray_16U_RGB_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.RGB_16U:
                    Convert_Gray_16U_RGB_16U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.BGR_8U:
                    Convert_Gray_16U_BGR_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.BGR_16U:
                    Convert_Gray_16U_BGR_16U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.ARGB_8U:
                    Convert_Gray_16U_ARGB_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.ARGB_16U:
                    Convert_Gray_16U_ARGB_16U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.BGRA_8U:
                    Convert_Gray_16U_BGRA_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.BGRA_16U:
                    Convert_Gray_16U_BGRA_16U ( source, srcRect, target, dstFormat );
                    return;
                }
                break;

            // Gray_16S follows the same pattern: six gray targets other than itself are missing
            // one entry, and all eight colour targets are present.
            case KnownFormat.Gray_16S:
                switch ( (KnownFormat)dstFormat )
                {
                case KnownFormat.Gray_8U:
                    Convert_Gray_16S_Gray_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_8S:
                    Convert_Gray_16S_Gray_8S ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_16U:
                    Convert_Gray_16S_Gray_16U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_32S:
                    Convert_Gray_16S_Gray_32S ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_32F:
                    Convert_Gray_16S_Gray_32F ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.RGB_8U:
                    Convert_Gray_16S_RGB_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.RGB_16U:
                    Convert_Gray_16S_RGB_16U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.BGR_8U:
                    Convert_Gray_16S_BGR_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.BGR_16U:
                    Convert_Gray_16S_BGR_16U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.ARGB_8U:
                    Convert_Gray_16S_ARGB_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.ARGB_16U:
                    Convert_Gray_16S_ARGB_16U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.BGRA_8U:
                    Convert_Gray_16S_BGRA_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.BGRA_16U:
                    Convert_Gray_16S_BGRA_16U ( source, srcRect, target, dstFormat );
                    return;
                }
                break;

            // Gray_32S lists Gray_32F but not Gray_32S. A Gray_32S to Gray_32S request therefore
            // throws instead of copying.
            case KnownFormat.Gray_32S:
                switch ( (KnownFormat)dstFormat )
                {
                case KnownFormat.Gray_8U:
                    Convert_Gray_32S_Gray_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_8S:
                    Convert_Gray_32S_Gray_8S ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_16U:
                    Convert_Gray_32S_Gray_16U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_16S:
                    Convert_Gray_32S_Gray_16S ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_32F:
                    Convert_Gray_32S_Gray_32F ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.RGB_8U:
                    Convert_Gray_32S_RGB_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.RGB_16U:
                    Convert_Gray_32S_RGB_16U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.BGR_8U:
                    Convert_Gray_32S_BGR_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.BGR_16U:
                    Convert_Gray_32S_BGR_16U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.ARGB_8U:
                    Convert_Gray_32S_ARGB_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.ARGB_16U:
                    Convert_Gray_32S_ARGB_16U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.BGRA_8U:
                    Convert_Gray_32S_BGRA_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.BGRA_16U:
                    Convert_Gray_32S_BGRA_16U ( source, srcRect, target, dstFormat );
                    return;
                }
                break;

            // Gray_32F is the one floating-point source. It still dispatches to one routine per
            // target, with the handling of its values left to those routines.
            case KnownFormat.Gray_32F:
                switch ( (KnownFormat)dstFormat )
                {
                case KnownFormat.Gray_8U:
                    Convert_Gray_32F_Gray_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_8S:
                    Convert_Gray_32F_Gray_8S ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_16U:
                    Convert_Gray_32F_Gray_16U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_16S:
                    Convert_Gray_32F_Gray_16S ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_32S:
                    Convert_Gray_32F_Gray_32S ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.RGB_8U:
                    Convert_Gray_32F_RGB_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.RGB_16U:
                    Convert_Gray_32F_RGB_16U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.BGR_8U:
                    Convert_Gray_32F_BGR_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.BGR_16U:
                    Convert_Gray_32F_BGR_16U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.ARGB_8U:
                    Convert_Gray_32F_ARGB_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.ARGB_16U:
                    Convert_Gray_32F_ARGB_16U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.BGRA_8U:
                    Convert_Gray_32F_BGRA_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.BGRA_16U:
                    Convert_Gray_32F_BGRA_16U ( source, srcRect, target, dstFormat );
                    return;
                }
                break;

            // Colour sources such as RGB_8U list all six gray targets. Each colour-to-gray depth
            // and signedness combination has its own dedicated routine.
            case KnownFormat.RGB_8U:
                switch ( (KnownFormat)dstFormat )
                {
                case KnownFormat.Gray_8U:
                    Convert_RGB_8U_Gray_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_8S:
                    Convert_RGB_8U_Gray_8S ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_16U:
                    Convert_RGB_8U_Gray_16U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_16S:
                    Convert_RGB_8U_Gray_16S ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_32S:
                    Convert_RGB_8U_Gray_32S ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_32F:
                    Convert_RGB_8U_Gray_32F ( source, srcRect, target, dstFormat );
                    return;

                // A pair with the same channel order and a different depth still gets its own
                // routine. Only the exact same layout is missing from each inner switch.
                case KnownFormat.RGB_16U:
                    Convert_RGB_8U_RGB_16U ( source, srcRect, target, dstFormat );
                    return;

                // RGB_8U to BGR_8U has equal depth and a different channel order, and it is
                // dispatched like any other pair.
                case KnownFormat.BGR_8U:
                    Convert_RGB_8U_BGR_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.BGR_16U:
                    Convert_RGB_8U_BGR_16U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.ARGB_8U:
                    Convert_RGB_8U_ARGB_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.ARGB_16U:
                    Convert_RGB_8U_ARGB_16U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.BGRA_8U:
                    Convert_RGB_8U_BGRA_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.BGRA_16U:
                    Convert_RGB_8U_BGRA_16U ( source, srcRect, target, dstFormat );
                    return;
                }
                break;

            // RGB_16U can go to RGB_8U and every other listed layout except RGB_16U.
            case KnownFormat.RGB_16U:
                switch ( (KnownFormat)dstFormat )
                {
                case KnownFormat.Gray_8U:
                    Convert_RGB_16U_Gray_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_8S:
                    Convert_RGB_16U_Gray_8S ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_16U:
                    Convert_RGB_16U_Gray_16U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_16S:
                    Convert_RGB_16U_Gray_16S ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_32S:
                    Convert_RGB_16U_Gray_32S ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_32F:
                    Convert_RGB_16U_Gray_32F ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.RGB_8U:
                    Convert_RGB_16U_RGB_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.BGR_8U:
                    Convert_RGB_16U_BGR_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.BGR_16U:
                    Convert_RGB_16U_BGR_16U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.ARGB_8U:
                    Convert_RGB_16U_ARGB_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.ARGB_16U:
                    Convert_RGB_16U_ARGB_16U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.BGRA_8U:
                    Convert_RGB_16U_BGRA_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.BGRA_16U:
                    Convert_RGB_16U_BGRA_16U ( source, srcRect, target, dstFormat );
                    return;
                }
                break;

            // BGR_8U source case. Its inner switch leaves out BGR_8U and keeps the other thirteen
            // targets, including both RGB depths.
            case KnownFormat.BGR_8U:
                switch ( (KnownFormat)dstFormat )
                {
                case KnownFormat.Gray_8U:
                    Convert_BGR_8U_Gray_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_8S:
                    Convert_BGR_8U_Gray_8S ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_16U:
                    Convert_BGR_8U_Gray_16U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_16S:
                    Convert_BGR_8U_Gray_16S ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_32S:
                    Convert_BGR_8U_Gray_32S ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_32F:
                    Convert_BGR_8U_Gray_32F ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.RGB_8U:
                    Convert_BGR_8U_RGB_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.RGB_16U:
                    Convert_BGR_8U_RGB_16U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.BGR_16U:
                    Convert_BGR_8U_BGR_16U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.ARGB_8U:
                    Convert_BGR_8U_ARGB_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.ARGB_16U:
                    Convert_BGR_8U_ARGB_16U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.BGRA_8U:
                    Convert_BGR_8U_BGRA_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.BGRA_16U:
                    Convert_BGR_8U_BGRA_16U ( source, srcRect, target, dstFormat );
                    return;
                }
                break;

            // BGR_16U source case. It leaves out only BGR_16U; BGR_8U is present as a target.
            case KnownFormat.BGR_16U:
                switch ( (KnownFormat)dstFormat )
                {
                case KnownFormat.Gray_8U:
                    Convert_BGR_16U_Gray_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_8S:
                    Convert_BGR_16U_Gray_8S ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_16U:
                    Convert_BGR_16U_Gray_16U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_16S:
                    Convert_BGR_16U_Gray_16S ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_32S:
                    Convert_BGR_16U_Gray_32S ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_32F:
                    Convert_BGR_16U_Gray_32F ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.RGB_8U:
                    Convert_BGR_16U_RGB_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.RGB_16U:
                    Convert_BGR_16U_RGB_16U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.BGR_8U:
                    Convert_BGR_16U_BGR_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.ARGB_8U:
                    Convert_BGR_16U_ARGB_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.ARGB_16U:
                    Convert_BGR_16U_ARGB_16U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.BGRA_8U:
                    Convert_BGR_16U_BGRA_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.BGRA_16U:
                    Convert_BGR_16U_BGRA_16U ( source, srcRect, target, dstFormat );
                    return;
                }
                break;

            // ARGB_8U is the first four-channel source. Its targets include three-channel layouts
            // and gray layouts, as well as ARGB_16U and both BGRA depths.
            case KnownFormat.ARGB_8U:
                switch ( (KnownFormat)dstFormat )
                {
                case KnownFormat.Gray_8U:
                    Convert_ARGB_8U_Gray_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_8S:
                    Convert_ARGB_8U_Gray_8S ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_16U:
                    Convert_ARGB_8U_Gray_16U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_16S:
                    Convert_ARGB_8U_Gray_16S ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_32S:
                    Convert_ARGB_8U_Gray_32S ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_32F:
                    Convert_ARGB_8U_Gray_32F ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.RGB_8U:
                    Convert_ARGB_8U_RGB_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.RGB_16U:
                    Convert_ARGB_8U_RGB_16U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.BGR_8U:
                    Convert_ARGB_8U_BGR_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.BGR_16U:
                    Convert_ARGB_8U_BGR_16U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.ARGB_16U:
                    Convert_ARGB_8U_ARGB_16U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.BGRA_8U:
                    Convert_ARGB_8U_BGRA_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.BGRA_16U:
                    Convert_ARGB_8U_BGRA_16U ( source, srcRect, target, dstFormat );
                    return;
                }
                break;

            // ARGB_16U source case. It lists ARGB_8U and all other layouts except ARGB_16U.
            case KnownFormat.ARGB_16U:
                switch ( (KnownFormat)dstFormat )
                {
                case KnownFormat.Gray_8U:
                    Convert_ARGB_16U_Gray_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_8S:
                    Convert_ARGB_16U_Gray_8S ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_16U:
                    Convert_ARGB_16U_Gray_16U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_16S:
                    Convert_ARGB_16U_Gray_16S ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_32S:
                    Convert_ARGB_16U_Gray_32S ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_32F:
                    Convert_ARGB_16U_Gray_32F ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.RGB_8U:
                    Convert_ARGB_16U_RGB_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.RGB_16U:
                    Convert_ARGB_16U_RGB_16U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.BGR_8U:
                    Convert_ARGB_16U_BGR_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.BGR_16U:
                    Convert_ARGB_16U_BGR_16U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.ARGB_8U:
                    Convert_ARGB_16U_ARGB_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.BGRA_8U:
                    Convert_ARGB_16U_BGRA_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.BGRA_16U:
                    Convert_ARGB_16U_BGRA_16U ( source, srcRect, target, dstFormat );
                    return;
                }
                break;

            // BGRA_8U source case. It has thirteen targets with no BGRA_8U entry, so same-layout
            // requests throw.
            case KnownFormat.BGRA_8U:
                switch ( (KnownFormat)dstFormat )
                {
                case KnownFormat.Gray_8U:
                    Convert_BGRA_8U_Gray_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_8S:
                    Convert_BGRA_8U_Gray_8S ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_16U:
                    Convert_BGRA_8U_Gray_16U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_16S:
                    Convert_BGRA_8U_Gray_16S ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_32S:
                    Convert_BGRA_8U_Gray_32S ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_32F:
                    Convert_BGRA_8U_Gray_32F ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.RGB_8U:
                    Convert_BGRA_8U_RGB_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.RGB_16U:
                    Convert_BGRA_8U_RGB_16U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.BGR_8U:
                    Convert_BGRA_8U_BGR_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.BGR_16U:
                    Convert_BGRA_8U_BGR_16U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.ARGB_8U:
                    Convert_BGRA_8U_ARGB_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.ARGB_16U:
                    Convert_BGRA_8U_ARGB_16U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.BGRA_16U:
                    Convert_BGRA_8U_BGRA_16U ( source, srcRect, target, dstFormat );
                    return;
                }
                break;

            // BGRA_16U source case, the last one listed. It has no BGRA_16U target, and any
            // destination outside its inner switch falls to the throw below.
            case KnownFormat.BGRA_16U:
                switch ( (KnownFormat)dstFormat )
                {
                case KnownFormat.Gray_8U:
                    Convert_BGRA_16U_Gray_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_8S:
                    Convert_BGRA_16U_Gray_8S ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_16U:
                    Convert_BGRA_16U_Gray_16U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_16S:
                    Convert_BGRA_16U_Gray_16S ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_32S:
                    Convert_BGRA_16U_Gray_32S ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.Gray_32F:
                    Convert_BGRA_16U_Gray_32F ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.RGB_8U:
                    Convert_BGRA_16U_RGB_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.RGB_16U:
                    Convert_BGRA_16U_RGB_16U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.BGR_8U:
                    Convert_BGRA_16U_BGR_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.BGR_16U:
                    Convert_BGRA_16U_BGR_16U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.ARGB_8U:
                    Convert_BGRA_16U_ARGB_8U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.ARGB_16U:
                    Convert_BGRA_16U_ARGB_16U ( source, srcRect, target, dstFormat );
                    return;

                case KnownFormat.BGRA_8U:
                    Convert_BGRA_16U_BGRA_8U ( source, srcRect, target, dstFormat );
                    return;
                }
                break;
            }

            // Any pair that reaches this line throws. That includes identical source and
            // destination layouts and any value outside the fourteen listed cases. The message
            // names both sides as "source->destination", for example "BGRA_16U->BGRA_16U". No
            // routine has run, so nothing has been written to target.
            throw new System.NotSupportedException ( $"{(KnownFormat)source.PixelFormat}->{(KnownFormat)dstFormat}" );
        }

        /// <summary>
        /// Converts srcRect of a Gray_8U source into Gray_8S pixels at target, one row at a time.
        /// Each pass copies source row srcRect.Y + i into a stack buffer. It then converts
        /// srcRect.Width pixels into the destination row that starts target.Y + i rows and target.X
        /// pixels into target. Destination row i always matches source row srcRect.Y + i, so rows
        /// keep their order and the region is neither flipped nor scaled. With a height of zero no
        /// row is read and target is left untouched.
        /// </summary>
        unsafe private static void Convert_Gray_8U_Gray_8S ( IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat )
        {
            // The buffer is sized by the stride of the whole source width, not by srcRect.Width.
            // This lets it hold a full source line whatever the rectangle's X offset and width.
            int srcLineSize = source.PixelFormat.GetStride ( source.Width, true );

            // stackalloc sits outside the row loop so that one buffer is reused for every row.
            // Stack memory is only released when the method returns, so allocating inside the loop
            // would grow the stack on each iteration. The buffer's size scales with the source
            // image width.
            byte* pSrcBuffer = stackalloc byte[srcLineSize];
            // Wrapping the stack buffer in a CopyDst gives it a Scan0 to hand to CopyLinePixelsTo.
            // The span below points into this same memory, so both must stay valid for the whole
            // method, which stackalloc ensures.
            var srcBuffer = new CopyDst ( pSrcBuffer, srcLineSize );

            // The column offset uses the destination format's BytesPerPixel, so target.X counts
            // destination pixels, not bytes. For example, target.X of 3 with 1 byte per pixel
            // starts 3 bytes into the row.
            int step = dstFormat.BytesPerPixel;
            // This span is built once and views the first srcRect.Width pixels of the buffer. Each
            // row copy overwrites that memory, so src[j] always reads the current row. It reads
            // from offset 0, so pixel j of the rectangle is whatever CopyLinePixelsTo places at
            // position j when given srcRect.X as the start column. A negative srcRect.Width makes
            // the Span constructor throw ArgumentOutOfRangeException.
            var src = new Span<Gray_8U> ( srcBuffer.Scan0.ToPointer (), srcRect.Width );

            for ( int i = 0; i < srcRect.Height; i++ )
            {
                // Source row srcRect.Y + i is copied starting at column srcRect.X. This must come
                // before the inner loop, because src views the buffer this call fills.
                source.CopyLinePixelsTo ( srcBuffer.Scan0, srcRect.Y + i, srcRect.X );

                // The row address is Scan0 plus Stride times (target.Y + i) plus target.X times
                // step. The product is taken in long so large images do not overflow int: a stride
                // of 40000 at row 60000 is 2,400,000,000 bytes, beyond int.MaxValue of
                // 2,147,483,647. Example: Stride 64, target.Y 2, i 1, target.X 3 and step 1 give
                // an offset of 64 × 3 + 3 = 195 bytes.
                var dst = new Span<Gray_8S> ( ( (byte*)target.Scan0.ToPointer () + (long)target.Stride * ( target.Y + i ) ) + target.X * step, srcRect.Width );
                // Each pixel pair goes by reference to the DefaultPixelConverter.Instance.Convert
                // overload selected by the Gray_8U and Gray_8S element types. That overload
                // receives the destination slot itself, not a copy. A width of zero skips the
                // loop, so only the row copy happens for that row.
                for ( int j = 0; j < srcRect.Width; j++ )
                {
                    DefaultPixelConverter.Instance.Convert ( ref src[j], ref dst[j] );
                }
            }
        }
    }
}
