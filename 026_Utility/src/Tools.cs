/*
 * Wraps a native image-processing library behind static helpers that accept raw 8-bit or 24-bit
 * buffers, System.Drawing bitmaps, or IBitmapData views. Bitmap overloads check the pixel format,
 * lock the bits, and pass Scan0, width, stride and height to the matching DllInvoke routine. They
 * unlock afterwards. IntPtr overloads forward directly, so the caller owns those buffers and must
 * keep them valid for the call. Failed format or size checks return false, null or 0, and many
 * also store a message in the shared static LastError. GetBrightDark and FitBrightness instead
 * turn exceptions into ActionResultValue faults. getOutBox yields an axis-aligned box plus a tilt
 * angle, which the two transformROI methods use to move rectangles between that box's frame and
 * global coordinates.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using SysaLix.Common;
using SysaLix.Imaging;
using BitmapData = System.Drawing.Imaging.BitmapData;
using Point = System.Drawing.Point;

namespace Utility
{
    /// <summary>
    /// 小工具封装
    /// </summary>
    public static partial class Tools
    {

        /// <summary>
        /// 验证函数库
        /// </summary>
        /// <exception cref="DllNotFoundException">必须文件缺失时丢出异常</exception>
        public static void Validate() => DllInvoke.ValidateDll();

        /// <summary>
        /// Values are cast to int and reach the native Bayer conversions as bare numbers, so
        /// renumbering members changes what the native side receives.
        /// </summary>
        public enum BayerType
        {
            BGGR = 0,
            RGGB = 1,
            GRBG = 2,
            GBRG = 3
        }

        /// <summary>
        /// Cast to int for Bayer2Gray and DIB2Gray, so the member order and values are part of the
        /// native contract.
        /// </summary>
        public enum Channel
        {
            R = 0,
            G = 1,
            B = 2,
            RG = 3,
            RB = 4,
            GB = 5,
            RGB = 6,
            Gray = 7
        }

        /// <summary>
        /// One static field shared by all callers and threads. The methods here only assign it on
        /// failure paths and do not clear it on success, so it is meaningful only right after a
        /// call that reported false or null.
        /// </summary>
        private static string m_strLastError = "";

        public static string LastError { get { return m_strLastError; } }

        /// <summary>
        /// 预创建CUDA上下文，显著降低用GPU加速后第一次使用该加速时的启动时间。
        /// </summary>
        public static bool PrebuildCudaEnv()
        {
            // The native call returns a floating-point value. Anything above 0.001 is treated as
            // success, and zero or negative results give false.
            if (DllInvoke.PrebuildCudaEnvDll() > 0.001)
                return true;
            else
                return false;
        }
        /// <summary>
        /// 腐蚀
        /// </summary>
        public static void erode(IntPtr Gray8, int Width, int Stride, int Height, int ErodeTimes)
        {
            // Has no output argument, so its effect is on the given buffer. Stride is passed next
            // to Width so rows with padding can be described, and the repeat count is forwarded
            // unchanged.
            DllInvoke.erodeDll(Gray8, Width, Stride, Height, ErodeTimes);
        }
        /// <summary>
        /// 外扩
        /// </summary>
        public static void expand(IntPtr Gray8, int Width, int Stride, int Height, int ErodeTimes)
        {
            // Same argument layout as erode and likewise has no separate output buffer. The count
            // keeps the name ErodeTimes here too.
            DllInvoke.expandDll(Gray8, Width, Stride, Height, ErodeTimes);
        }
        /// <summary>
        /// 检查一双通道桶内灰度图是否为纯白图。只看左右两侧边缘，不看中间
        /// </summary>
        /// <param name="puchDIB">桶内灰度图</param>
        /// <param name="nWidth">小图宽</param>
        /// <param name="nStride">小图步幅</param>
        /// <param name="nHeight">小图高</param>
        /// <param name="nThresh">若超过该阈值则认为不是白图</param>
        /// <returns></returns>
        public static bool isBlank(IntPtr puchDIB, int nWidth, int nStride, int nHeight, int nThresh)
        {
            // The boolean comes straight from the native check, with nThresh forwarded as is.
            return DllInvoke.isBlankDll(puchDIB, nWidth, nStride, nHeight, nThresh);
        }
        /// <summary>
        /// 将图像边缘的尖角修改为直角
        /// </summary>
        /// <param name="Gray8">源图</param>
        /// <param name="Width">源图宽</param>
        /// <param name="Stride">源图步幅</param>
        /// <param name="Height">源图高</param>
        /// <param name="ConvexCornerSize">要修理的边长</param>
        /// <param name="ConcaveCornerSize">要修理的边长</param>
        public static void cutCornor(IntPtr Gray8, int Width, int Stride, int Height, int ConvexCornerSize, int ConcaveCornerSize)
        {
            // Both corner sizes are forwarded unchecked, and the result lands in the given buffer
            // because there is no output argument.
            DllInvoke.cutCornorDll(Gray8, Width, Stride, Height, ConvexCornerSize, ConcaveCornerSize);
        }
        /// <summary>
        /// 灰度图转BGRA
        /// </summary>
        public static void Gray8ToBGRA(IntPtr Gray8, IntPtr BGRA, int Width, int StrideGray, int Height)
        {
            // The caller allocates BGRA for Width x Height four-byte pixels. Only the gray stride
            // is passed, so no destination stride is given to the native routine.
            DllInvoke.Gray8ToBGRADll(Gray8, BGRA, Width, StrideGray, Height);
        }

        /// <summary>
        /// 垂直倾斜修图，会修改边缘并填充填充色
        /// </summary>
        /// <param name="GraySrc">源图数据指针</param>
        /// <param name="WidthSrc">源图宽度</param>
        /// <param name="StrideSrc">源图步幅，若WidthSrc等于StrideSrc，则是8位灰度图</param>
        /// <param name="HeightSrc">源图高度</param>
        /// <param name="StartRowSrc">被修改的行起始行号</param>
        /// <param name="RowNum">要修改的行数</param>
        /// <param name="LiftPix">该区域图像需要提起的高度，一般越往下该值越大</param>
        /// <param name="GrayDst">输出图地址</param>
        /// <param name="WidthDst">输出图宽</param>
        /// <param name="StrideDst">输出图步幅</param>
        /// <param name="HeightDst">输出图高</param>
        /// <param name="StartRowDst">输出图填充色所填充到的开始行。下面是填充填充色的区域。</param>
        public static void skewVerticalGray(IntPtr GraySrc, int WidthSrc, int StrideSrc, int HeightSrc, int StartRowSrc, int RowNum, float LiftPix, IntPtr GrayDst, int WidthDst, int StrideDst, int HeightDst, int StartRowDst, bool UseCuda)
        {
            // Nothing is validated here: StartRowSrc plus RowNum must already fit HeightSrc, and
            // StartRowDst must fit HeightDst, before the call.
            DllInvoke.skewVerticalGrayDll(GraySrc, WidthSrc, StrideSrc, HeightSrc, StartRowSrc, RowNum, LiftPix, GrayDst, WidthDst, StrideDst, HeightDst, StartRowDst, UseCuda);
        }
        /// <summary>
        /// 垂直倾斜修图，会修改边缘并填充填充色
        /// </summary>
        public static void skewVerticalDIB(IntPtr DIBSrc, int WidthSrc, int nStrideSrc, int HeightSrc, int StartRowSrc, int RowNum, float LiftPix, IntPtr DIBDst, int WidthDst, int nStrideDst, int HeightDst, int StartRowDst = 0, bool UseCuda = false)
        {
            // Unlike skewVerticalGray, StartRowDst defaults to 0 and UseCuda to false, so callers
            // that omit them get those values.
            DllInvoke.skewVerticalDIBDll(DIBSrc, WidthSrc, nStrideSrc, HeightSrc, StartRowSrc, RowNum, LiftPix, DIBDst, WidthDst, nStrideDst, HeightDst, StartRowDst, UseCuda);
        }
        /// <summary>
        /// 取得DIB的子图，需要UseCuda编译
        /// </summary>
        public static IBitmapData getSubDIB(IBitmapData data, Point Center, Size Size, float Angle)
        {
            // Only BGR_8U input is accepted. Any other format sets LastError and returns null
            // instead of throwing.
            if (data.PixelFormat != PixelFormatInfo.BGR_8U)
            {
                m_strLastError = "图像必须为24位";
                return null;
            }
            // The new buffer has exactly the requested size and the same 24-bit format, and it is
            // returned to the caller, who owns it.
            SysaLix.Imaging.BitmapData result = new SysaLix.Imaging.BitmapData(Size.Width, Size.Height, PixelFormatInfo.BGR_8U, true);

            DllInvoke.getSubDIB1(data.Scan0, data.Width, data.Height, result.Scan0, result.Width, result.Height, Center.X, Center.Y, Angle);

            return result;
        }
        /// <summary>
        /// 截取一个灰度子图
        /// </summary>
        public static void getSubGray(IBitmapData src, IntPtr SubGray8, int SubWidth, int SubStride, int SubHeight, int Sx, int Sy)
        {
            // Takes the source geometry from the IBitmapData. The destination is still a raw
            // buffer the caller must allocate for SubStride x SubHeight bytes.
            DllInvoke.getSubGrayDll(src.Scan0, src.Width, src.Stride, src.Height, SubGray8, SubWidth, SubStride, SubHeight, Sx, Sy);
        }
        /// <summary>
        /// 截取一个灰度子图
        /// </summary>
        public static void getSubGray(IntPtr Gray8, int Width, int Stride, int Height, IntPtr SubGray8, int SubWidth, int SubStride, int SubHeight, int Sx, int Sy)
        {
            // Sx and Sy are the top-left corner of the cut in source pixels, as the ROI overloads
            // pass ROI.X and ROI.Y here. They are forwarded unchecked.
            DllInvoke.getSubGrayDll(Gray8, Width, Stride, Height, SubGray8, SubWidth, SubStride, SubHeight, Sx, Sy);
        }
        /// <summary>
        /// 截取子图，可以指定旋转角度，不需要旋转的话Angle=0.0f即可
        /// </summary>
        public static Bitmap getSubGray(IntPtr Gray8, int Width, int Stride, int Height, Rectangle ROI, float Angle = 0.0f)
        {
            // The result is an 8bpp indexed Bitmap sized to the ROI. The caller must dispose it.
            Bitmap result = new Bitmap(ROI.Width, ROI.Height, System.Drawing.Imaging.PixelFormat.Format8bppIndexed);

            // Bitmap.Palette returns a copy, so the 256 entries are filled with a gray ramp (index
            // i shows as RGB i,i,i) and the palette is assigned back. Without that assignment the
            // image would keep its default indexed palette.
            ColorPalette palette = result.Palette;
            for (int i = 0; i < palette.Entries.Length; i++)
            {
                palette.Entries[i] = Color.FromArgb(i, i, i);
            }
            result.Palette = palette;

            // Scan0 and Stride stay valid only until UnlockBits. GDI+ pads rows to four bytes, so
            // subData.Stride can exceed ROI.Width, which is why the stride is passed separately.
            BitmapData subData = result.LockBits(new Rectangle(0, 0, result.Width, result.Height), ImageLockMode.ReadWrite, result.PixelFormat);

            // Angles whose magnitude is below 0.01 are treated as zero and take the plain copy
            // starting at ROI.X, ROI.Y.
            if (Math.Abs(Angle) < 0.01)
            {
                DllInvoke.getSubGrayDll(Gray8, Width, Stride, Height, subData.Scan0, subData.Width, subData.Stride, subData.Height, ROI.X, ROI.Y);
            }
            else
            {
                // The rotated path passes the ROI centre in float rather than its corner. For
                // example, ROI (10,20,31,40) gives (25.5, 40).
                DllInvoke.getSubGray1Dll(Gray8, Width, Stride, Height, subData.Scan0, subData.Width, subData.Stride, subData.Height,
                   ROI.X + ROI.Width / 2.0f, ROI.Y + ROI.Height / 2.0f, Angle);
            }
            // Unlocking commits the written pixels to the Bitmap before it is handed out.
            result.UnlockBits(subData);
            return result;
        }
        /// <summary>
        /// 截取子图，可以指定旋转角度，不需要旋转的话Angle=0.0f即可
        /// </summary>
        public static IBitmapData getSubGray(this IBitmapData bitmapData, Rectangle ROI, float Angle = 0.0f)
        {
            // The result keeps the source PixelFormat rather than forcing 8-bit, and the caller
            // owns the new buffer. Because this is an extension method, it can be called as
            // bitmapData.getSubGray(roi).
            SysaLix.Imaging.BitmapData subData = new SysaLix.Imaging.BitmapData(ROI.Width, ROI.Height, bitmapData.PixelFormat, true);
            // Same 0.01 threshold and corner-versus-centre rule as the Bitmap overload.
            if (Math.Abs(Angle) < 0.01)
            {
                DllInvoke.getSubGrayDll(bitmapData.Scan0, bitmapData.Width, bitmapData.Stride, bitmapData.Height, subData.Scan0, subData.Width, subData.Stride, subData.Height, ROI.X, ROI.Y);
            }
            else
            {
                DllInvoke.getSubGray1Dll(bitmapData.Scan0, bitmapData.Width, bitmapData.Stride, bitmapData.Height, subData.Scan0, subData.Width, subData.Stride, subData.Height,
                   ROI.X + ROI.Width / 2.0f, ROI.Y + ROI.Height / 2.0f, Angle);
            }

            return subData;
        }
        /// <summary>
        /// 将灰度图某个区域的灰度值设置为去底后的值
        /// </summary>
        /// <param name="Gray8"></param>
        /// <param name="Width"></param>
        /// <param name="Stride"></param>
        /// <param name="Height"></param>
        /// <param name="ROI">指定区域</param>
        public static void clearSubGray(IntPtr Gray8, int Width, int Stride, int Height, Rectangle ROI)
        {
            // ROI is split into X, Y, Width and Height for the native call. No clipping against
            // the image is done here.
            DllInvoke.clearSubGrayDll(Gray8, Width, Stride, Height, ROI.X, ROI.Y, ROI.Width, ROI.Height);
        }
        /// <summary>
        /// 根据特征画框
        /// </summary>
        public static float findMark(Bitmap GraySrc, Bitmap GrayTmpl, out PointF CenterPos, int Acc)
        {
            // The out value is set before any check, so the early return leaves CenterPos empty.
            CenterPos = PointF.Empty;
            // Both images must be 8bpp indexed. A mismatch returns 0 without touching LastError,
            // so a 0 result is the only sign of it.
            if (GraySrc.PixelFormat != PixelFormat.Format8bppIndexed || GrayTmpl.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                return 0;
            }

            // Two-element buffer the native routine fills. It is copied into CenterPos as X then Y
            // after unlocking.
            float[] Centroid = new float[2];

            // Both bitmaps stay locked for the whole native call because it reads through their
            // Scan0 pointers.
            BitmapData dataSrc = GraySrc.LockBits(new Rectangle(0, 0, GraySrc.Width, GraySrc.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, GraySrc.PixelFormat);
            BitmapData dataTmpl = GrayTmpl.LockBits(new Rectangle(0, 0, GrayTmpl.Width, GrayTmpl.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, GrayTmpl.PixelFormat);

            float Degree = DllInvoke.findMarkDll(dataSrc.Scan0, dataSrc.Width, dataSrc.Stride, dataSrc.Height,
                dataTmpl.Scan0, dataTmpl.Width, dataTmpl.Stride, dataTmpl.Height, Centroid, Acc);

            GraySrc.UnlockBits(dataSrc);
            GrayTmpl.UnlockBits(dataTmpl);

            CenterPos.X = Centroid[0];
            CenterPos.Y = Centroid[1];

            return Degree;
        }
        /// <summary>
        /// 根据特征画框
        /// </summary>
        public static float findMarkDetail(Bitmap GraySrc, Bitmap GrayTmpl, out PointF CenterPos, int Acc, bool TmplWithMask, out float globalMatchRate)
        {
            // Both outs are reset first, so the format-failure path returns 0 with a zero rate and
            // an empty centre.
            globalMatchRate = 0;
            CenterPos = PointF.Empty;
            if (GraySrc.PixelFormat != PixelFormat.Format8bppIndexed || GrayTmpl.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                return 0;
            }

            float[] Centroid = new float[2];

            BitmapData dataSrc = GraySrc.LockBits(new Rectangle(0, 0, GraySrc.Width, GraySrc.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, GraySrc.PixelFormat);
            BitmapData dataTmpl = GrayTmpl.LockBits(new Rectangle(0, 0, GrayTmpl.Width, GrayTmpl.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, GrayTmpl.PixelFormat);
            float Degree = 0;
            // TmplWithMask selects the masked native variant. That variant takes no rate argument,
            // so globalMatchRate stays 0 on that path; only the unmasked call writes it through
            // ref.
            if (TmplWithMask)
            {
                Degree = DllInvoke.findMarkDetailTemplateHaveMaskDll(dataSrc.Scan0, dataSrc.Width, dataSrc.Stride, dataSrc.Height,
                    dataTmpl.Scan0, dataTmpl.Width, dataTmpl.Stride, dataTmpl.Height, Centroid, Acc);
            }
            else
            {
                Degree = DllInvoke.findMarkDetailDll(dataSrc.Scan0, dataSrc.Width, dataSrc.Stride, dataSrc.Height,
                    dataTmpl.Scan0, dataTmpl.Width, dataTmpl.Stride, dataTmpl.Height, Centroid, Acc, ref globalMatchRate);
            }
            // Unlocking happens before the centroid copy, but Centroid is a managed array and is
            // unaffected by the locks.
            GraySrc.UnlockBits(dataSrc);
            GrayTmpl.UnlockBits(dataTmpl);

            CenterPos.X = Centroid[0];
            CenterPos.Y = Centroid[1];

            return Degree;
        }
        /// <summary>
        /// 根据特征画框
        /// </summary>
        public static float findMarkDetail(Bitmap GraySrc, IntPtr GrayTmpl, int TmplWidth, int TmplStride, int TmplHeight, out PointF CenterPos, int Acc, bool TmplWithMask, out float globalMatchRate)
        {
            // Same resets as the Bitmap overload. Here only the source is locked, and the template
            // is a caller-owned buffer described by TmplWidth, TmplStride and TmplHeight.
            globalMatchRate = 0;
            CenterPos = PointF.Empty;
            if (GraySrc.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                return 0;
            }


            float[] Centroid = new float[2];

            BitmapData dataSrc = GraySrc.LockBits(new Rectangle(0, 0, GraySrc.Width, GraySrc.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, GraySrc.PixelFormat);

            float Degree;//可能多个标记点区域被搜出来，搜一个只返回这个匹配度就行了。需外部循环逐个去掉。
            // Same masked/unmasked split as the other findMarkDetail, with globalMatchRate filled
            // only by the unmasked call.
            if (TmplWithMask)
            {
                Degree = DllInvoke.findMarkDetailTemplateHaveMaskDll(dataSrc.Scan0, dataSrc.Width, dataSrc.Stride, dataSrc.Height,
                    GrayTmpl, TmplWidth, TmplStride, TmplHeight, Centroid, Acc);
            }
            else
            {
                Degree = DllInvoke.findMarkDetailDll(dataSrc.Scan0, dataSrc.Width, dataSrc.Stride, dataSrc.Height,
                    GrayTmpl, TmplWidth, TmplStride, TmplHeight, Centroid, Acc, ref globalMatchRate);
            }
            GraySrc.UnlockBits(dataSrc);

            CenterPos.X = Centroid[0];
            CenterPos.Y = Centroid[1];

            return Degree;
        }
        /// <summary>
        /// 缩小图像，当图像很大时可以先缩小，以加速后续处理。Scale为倍率
        /// </summary>
        public static bool scaleSmallNearestGray(IntPtr SrcGray, int WidthSrc, int StrideSrc, int HeightSrc, out Bitmap DstGray, int Scale)
        {
            DstGray = null;
            // A Scale below 2 is rejected: DstGray stays null, LastError is set and false is
            // returned.
            if (Scale < 2)
            {
                m_strLastError = "缩小倍率不得小于2";
                return false;
            }

            // Integer division drops the remainder. A 1001 x 750 source at Scale 2 gives a 500 x
            // 375 output, and a source smaller than Scale in either dimension gives a zero size.
            int nWidth = WidthSrc / Scale;
            int nHeight = HeightSrc / Scale;

            // The new bitmap is handed out through DstGray, and the caller must dispose it.
            DstGray = new Bitmap(nWidth, nHeight, PixelFormat.Format8bppIndexed);
            ColorPalette palette = DstGray.Palette;
            for (int i = 0; i < palette.Entries.Length; i++)
            {
                palette.Entries[i] = Color.FromArgb(i, i, i);
            }
            DstGray.Palette = palette;

            BitmapData dataDst = DstGray.LockBits(new Rectangle(0, 0, DstGray.Width, DstGray.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, DstGray.PixelFormat);

            // This native signature takes the destination first and the source second, the reverse
            // of most other calls in this class.
            DllInvoke.scaleSmallNearestGrayDll(dataDst.Scan0, dataDst.Width, dataDst.Stride, dataDst.Height, SrcGray, WidthSrc, StrideSrc, HeightSrc,
                Scale);

            DstGray.UnlockBits(dataDst);

            return true;
        }

        /// <summary>
        /// 缩小图像，当图像很大时可以先缩小，以加速后续处理。Scale为倍率
        /// </summary>
        public static bool scaleSmallNearestDIB2Gray(IntPtr SrcDIB, int WidthSrc, int StrideSrc, int HeightSrc, out Bitmap DstGray, int Scale)
        {
            // Same flow as scaleSmallNearestGray, except the source is a 24-bit buffer while the
            // output is still an 8bpp gray bitmap.
            DstGray = null;
            if (Scale < 2)
            {
                m_strLastError = "缩小倍率不得小于2";
                return false;
            }

            // Same integer-division sizing: WidthSrc 1001 at Scale 3 gives 333 columns.
            int nWidth = WidthSrc / Scale;
            int nHeight = HeightSrc / Scale;

            DstGray = new Bitmap(nWidth, nHeight, PixelFormat.Format8bppIndexed);
            ColorPalette palette = DstGray.Palette;
            for (int i = 0; i < palette.Entries.Length; i++)
            {
                palette.Entries[i] = Color.FromArgb(i, i, i);
            }
            DstGray.Palette = palette;

            BitmapData dataDst = DstGray.LockBits(new Rectangle(0, 0, DstGray.Width, DstGray.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, DstGray.PixelFormat);

            DllInvoke.scaleSmallNearestDIB2GrayDll(dataDst.Scan0, dataDst.Width, dataDst.Stride, dataDst.Height, SrcDIB, WidthSrc, StrideSrc, HeightSrc,
                Scale);

            DstGray.UnlockBits(dataDst);

            return true;
        }

        /// <summary>
        /// 缩小DIB图像
        /// </summary>
        /// <param name="src"></param>
        /// <param name="dst"></param>
        /// <param name="scale">缩小倍数</param>
        /// <returns></returns>
        public static bool ScaleSmallNearestDIB(IBitmapData src, IBitmapData dst, int scale)
        {
            // Checks run in order: scale, source format, then destination size. The first failure
            // sets LastError and returns false.
            if (scale < 2)
            {
                m_strLastError = "缩小倍率不得小于2";
                return false;
            }
            if (src.PixelFormat != PixelFormatInfo.BGR_8U)
            {
                m_strLastError = "输入图片必须为24位图片";
                return false;
            }
            // dst must be at least src/scale in each dimension. A 1000 x 801 source at scale 4
            // needs 250 x 200, and a larger dst also passes.
            if (dst.Width < src.Width / scale || dst.Height < src.Height / scale)
            {
                m_strLastError = "接收图像尺寸不足";
                return false;
            }
            // dst's own stride and size are forwarded, so a dst larger than needed is described
            // correctly to the native routine.
            DllInvoke.scaleSmallNearestDIBDll(dst.Scan0, dst.Width, dst.Stride, dst.Height, src.Scan0, src.Width, src.Stride, src.Height, scale);
            return true;
        }


        /// <summary>
        /// BAYER赛图转DIB
        /// </summary>
        public static void Bayer2DIB(BayerType Type, IntPtr Bayer, int BayerStride, IntPtr DIB, int DIBStride, int Width, int Height, bool UseCuda)
        {
            // The enum is converted to its int value at the boundary.
            DllInvoke.Bayer2DIB((int)Type, Bayer, BayerStride, DIB, DIBStride, Width, Height, UseCuda);
        }

        /// <summary>
        /// BAYER赛图转灰度图
        /// </summary>
        public static void Bayer2Gray(BayerType Type, Channel WhichChannel, IntPtr Bayer, int BayerStride, IntPtr Gray, int GrayStride, int Width, int Height, bool UseCuda)
        {
            // Both enums are converted to int. BayerStride and GrayStride describe the two buffers
            // independently.
            DllInvoke.Bayer2Gray((int)Type, (int)WhichChannel, Bayer, BayerStride, Gray, GrayStride, Width, Height, UseCuda);
        }

        /// <summary>
        /// DIB转灰度图
        /// </summary>
        public static void DIB2Gray(Channel WhichChannel, IntPtr DIB, IntPtr Gray, int Width, int GrayStride, int Height, bool UseCuda)
        {
            // Only the gray stride is passed, and no DIB stride is given.
            DllInvoke.DIB2Gray((int)WhichChannel, DIB, Gray, Width, GrayStride, Height, UseCuda);
        }

        /// <summary>
        /// 从DIB图像中根据配比取得灰度
        /// </summary>
        public static Bitmap getLayerFromDIB(Bitmap DIB, byte V1, byte V2, byte V3, byte Err1, byte Err2, byte Err3, bool UseCUDA)
        {
            // Only Format24bppRgb is accepted. Any other format returns null with LastError set.
            if (DIB.PixelFormat != PixelFormat.Format24bppRgb)
            {
                m_strLastError = "输入图像必须为24位彩色图片";
                return null;
            }

            // A new gray bitmap the same size as DIB, owned and disposed by the caller.
            // getOutBoxDIB relies on this overload.
            Bitmap result = new Bitmap(DIB.Width, DIB.Height, PixelFormat.Format8bppIndexed);

            ColorPalette palette = result.Palette;
            for (int i = 0; i < palette.Entries.Length; i++)
            {
                palette.Entries[i] = Color.FromArgb(i, i, i);
            }
            result.Palette = palette;

            // srcData here is the lock on the new gray result and bmpData the lock on DIB. The
            // raw-pointer overload then writes through the gray stride.
            BitmapData srcData = result.LockBits(new Rectangle(0, 0, result.Width, result.Height), ImageLockMode.ReadWrite, result.PixelFormat);
            BitmapData bmpData = DIB.LockBits(new Rectangle(0, 0, DIB.Width, DIB.Height), ImageLockMode.ReadWrite, DIB.PixelFormat);

            getLayerFromDIB(bmpData.Scan0, srcData.Scan0, DIB.Width, srcData.Stride, DIB.Height, V1, V2, V3, Err1, Err2, Err3, UseCUDA);

            result.UnlockBits(srcData);
            DIB.UnlockBits(bmpData);
            return result;
        }

        /// <summary>
        /// 从DIB图像中根据配比取得灰度
        /// </summary>
        public static bool getLayerFromDIB(IBitmapData dib, IBitmapData gray, byte V1, byte V2, byte V3, byte Err1, byte Err2, byte Err3, bool UseCUDA)
        {
            // Width and height come from gray, not dib, and no formats are checked. The method
            // returns true whenever the call completes.
            getLayerFromDIB(dib.Scan0, gray.Scan0, gray.Width, gray.Stride, gray.Height, V1, V2, V3, Err1, Err2, Err3, UseCUDA);
            return true;
        }
        /// <summary>
        /// 从DIB图像中根据配比取得灰度
        /// </summary>
        public static bool getLayerFromDIB(Bitmap DIB, Bitmap bmp, byte V1, byte V2, byte V3, byte Err1, byte Err2, byte Err3, bool UseCUDA)
        {
            // Checks run in order: DIB format, null bmp, matching size, then bmp format. The first
            // failure sets LastError and returns false.
            if (DIB.PixelFormat != PixelFormat.Format24bppRgb)
            {
                m_strLastError = "输入图像必须为24位彩色图片";
                return false;
            }
            if (bmp == null)
            {
                m_strLastError = "bmp不得为空";
                return false;
            }
            if (bmp.Size != DIB.Size)
            {
                m_strLastError = "输入图像宽高与bmp需要一致";
                return false;
            }
            if (bmp.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                m_strLastError = "bmp参数必须为8位灰度图片";
                return false;
            }
            // Same lock naming as the other Bitmap overload: srcData is the gray target and
            // bmpData the DIB.
            BitmapData srcData = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadWrite, bmp.PixelFormat);
            BitmapData bmpData = DIB.LockBits(new Rectangle(0, 0, DIB.Width, DIB.Height), ImageLockMode.ReadWrite, DIB.PixelFormat);
            getLayerFromDIB(bmpData.Scan0, srcData.Scan0, DIB.Width, srcData.Stride, DIB.Height, V1, V2, V3, Err1, Err2, Err3, UseCUDA);
            bmp.UnlockBits(srcData);
            DIB.UnlockBits(bmpData);
            return true;

        }
        /// <summary>
        /// Locks with the bitmap's own format and forwards without a format check. The raw-pointer
        /// inverseGray below does the work.
        /// </summary>
        public static void inverseGray(Bitmap Gray)
        {
            BitmapData dataGray = Gray.LockBits(new Rectangle(0, 0, Gray.Width, Gray.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, Gray.PixelFormat);
            inverseGray(dataGray.Scan0, dataGray.Width, dataGray.Stride, dataGray.Height);
            Gray.UnlockBits(dataGray);
        }
        /// <summary>
        /// FlipHer is passed unchanged to the native routine, which works on the given buffer.
        /// </summary>
        public static void flip(IntPtr Gray, int Width, int Stride, int Height, bool FlipHer)
        {
            DllInvoke.flipDll(Gray, Width, Stride, Height, FlipHer);
        }
        public static void inverseGray(IntPtr Gray, int Width, int Stride, int Height)
        {
            DllInvoke.inverseGrayDll(Gray, Width, Stride, Height);
        }

        /// <summary>
        /// Counts how many of V1, V2 and V3 are non-zero to choose between the two native routines.
        /// </summary>
        public static void getLayerFromDIB(IntPtr DIB, IntPtr Gray, int Width, int StrideGray, int Height, byte V1, byte V2, byte V3, byte Err1, byte Err2, byte Err3, bool UseCUDA)
        {
            int nCount = 0;
            if (V1 > 0) nCount++;
            if (V2 > 0) nCount++;
            if (V3 > 0) nCount++;

            // Two or more non-zero values use the combined routine with all three values and their
            // Err tolerances. The literal 2 is forwarded as given.
            if (nCount > 1)
            {
                DllInvoke.getLayerFromDIBDll(DIB, Gray, Width, StrideGray, Height, V1, V2, V3, 2, Err1, Err2, Err3, UseCUDA);
            }
            else
            {
                // With at most one non-zero value, the first non-zero one picks channel index 0, 1
                // or 2, and only that value is passed. For example, V1=0, V2=200, V3=0 calls
                // DIB2MonoDll with 1 and 200. If all three are zero, the last branch runs with
                // index 2 and V3 = 0. The Err values are ignored on this path.
                if (V1 > 0)
                    DllInvoke.DIB2MonoDll(DIB, Gray, Width, StrideGray, Height, 0, V1);
                else if (V2 > 0)
                    DllInvoke.DIB2MonoDll(DIB, Gray, Width, StrideGray, Height, 1, V2);
                else
                    DllInvoke.DIB2MonoDll(DIB, Gray, Width, StrideGray, Height, 2, V3);
            }
        }

        /// <summary>
        /// Cuts from a raw DIB into a new 8bpp gray bitmap owned by the caller. Only the source
        /// width and height are passed, with no source stride.
        /// </summary>
        public static Bitmap getSubGrayFromDIB(IntPtr DIB, int Width, int Height, Rectangle ROI, float Angle = 0)
        {
            Bitmap result = new Bitmap(ROI.Width, ROI.Height, System.Drawing.Imaging.PixelFormat.Format8bppIndexed);

            ColorPalette palette = result.Palette;
            for (int i = 0; i < palette.Entries.Length; i++)
            {
                palette.Entries[i] = Color.FromArgb(i, i, i);
            }
            result.Palette = palette;

            BitmapData subData = result.LockBits(new Rectangle(0, 0, result.Width, result.Height), ImageLockMode.ReadWrite, result.PixelFormat);

            // Same 0.01 rule: near-zero angles copy from the ROI corner, and others pass the float
            // centre and angle.
            if (Math.Abs(Angle) < 0.01)
            {
                DllInvoke.getSubGrayFromDIB(DIB, Width, Height, subData.Scan0, subData.Width, subData.Stride, subData.Height, ROI.X, ROI.Y);
            }
            else
            {
                DllInvoke.getSubGrayFromDIB1(DIB, Width, Height, subData.Scan0, subData.Width, subData.Stride, subData.Height,
                    ROI.X + ROI.Width / 2.0f, ROI.Y + ROI.Height / 2.0f, Angle);
            }


            result.UnlockBits(subData);
            return result;
        }

        /// <summary>
        /// 获取彩图各个通道的直方图
        /// </summary>
        public static bool getDIBHistogram(Bitmap DIB, int ColorType, out int[] Histogram1, out int[] Histogram2, out int[] Histogram3)
        {
            // The arrays are allocated before the format check, so callers always get three
            // zero-filled 256-entry arrays, even when false is returned.
            Histogram1 = new int[256];
            Histogram2 = new int[256];
            Histogram3 = new int[256];
            if (DIB.PixelFormat != PixelFormat.Format24bppRgb)
            {
                m_strLastError = "输入图像必须为24位彩色图片";
                return false;
            }

            BitmapData dataDIB = DIB.LockBits(new Rectangle(0, 0, DIB.Width, DIB.Height), ImageLockMode.ReadWrite, DIB.PixelFormat);

            // The native routine fills the three arrays. ColorType is forwarded without
            // validation.
            DllInvoke.getDIBHistogram(dataDIB.Scan0, dataDIB.Width, dataDIB.Stride, dataDIB.Height, ColorType, Histogram1, Histogram2, Histogram3);

            DIB.UnlockBits(dataDIB);
            return true;
        }

        public static bool pickColor(Bitmap DIB, int ColorType, int X, int Y, out int[] RGB, out int[] Color)
        {
            // Both arrays are created before the check, so they are non-null even on the false
            // path.
            RGB = new int[3];
            Color = new int[3];
            if (DIB.PixelFormat != PixelFormat.Format24bppRgb)
            {
                m_strLastError = "输入图像必须为24位彩色图片";
                return false;
            }

            BitmapData dataDIB = DIB.LockBits(new Rectangle(0, 0, DIB.Width, DIB.Height), ImageLockMode.ReadWrite, DIB.PixelFormat);

            // X and Y are not range-checked here. The literal 3 before the arrays is forwarded as
            // given.
            DllInvoke.pickColor(dataDIB.Scan0, dataDIB.Width, dataDIB.Stride, dataDIB.Height, ColorType, X, Y, 3, RGB, Color);


            DIB.UnlockBits(dataDIB);
            return true;
        }
        /// <summary>
        /// 从灰度图中取得OutBox区域
        /// </summary>
        /// <param name="Gray"></param>
        /// <param name="Thresh"></param>
        /// <param name="ROI">OutBox最小外接平行矩形框</param>
        /// <param name="Angle">OutBox倾斜角度</param>
        /// <returns></returns>
        public static bool getOutBox(Bitmap Gray, int Thresh, out Rectangle ROI, out float Angle)
        {
            // Outputs are reset so the format-failure path returns an empty Rectangle and a zero
            // angle.
            ROI = Rectangle.Empty;
            Angle = 0;

            if (Gray.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                m_strLastError = "输入图像必须为8位灰度图片";
                return false;
            }

            // Centroid receives the box centre, angle the tilt, and HW the two sizes. The next
            // statement turns them into ROI and Angle.
            float[] Centroid = new float[2];
            float angle = 0;
            float[] HW = new float[2];


            BitmapData dataGray = Gray.LockBits(new Rectangle(0, 0, Gray.Width, Gray.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, Gray.PixelFormat);

            DllInvoke.getOutBoxDll(dataGray.Scan0, dataGray.Width, dataGray.Stride, dataGray.Height, Thresh,
                Centroid, ref angle, HW);

            Gray.UnlockBits(dataGray);

            // Converts centre plus size into a corner rectangle by subtracting half of each size
            // and truncating. For example, centre (100.6, 50) with HW (40, 20) gives (80, 40, 40,
            // 20).
            ROI = new Rectangle((int)(Centroid[0] - HW[0] / 2), (int)(Centroid[1] - HW[1] / 2), (int)HW[0], (int)HW[1]);
            Angle = angle;
            return true;
        }

        /// <summary>
        /// 从灰度图中取得OutBox区域
        /// </summary>
        /// <param name="Gray">灰度图</param>
        /// <param name="Width">灰度图宽</param>
        /// <param name="Stride">灰度图步幅</param>
        /// <param name="Height">灰度图高</param>
        /// <param name="Thresh"></param>
        /// <param name="ROI">OutBox最小外接平行矩形框</param>
        /// <param name="Angle">OutBox倾斜角度</param>
        /// <returns></returns>
        public static bool getOutBox(IntPtr Gray, int Width, int Stride, int Height, int Thresh, out Rectangle ROI, out float Angle)
        {
            // Raw-buffer variant with no format check. It returns true in every case the code
            // reaches the end.
            ROI = Rectangle.Empty;
            Angle = 0;

            float[] Centroid = new float[2];
            float angle = 0;
            float[] HW = new float[2];

            DllInvoke.getOutBoxDll(Gray, Width, Stride, Height, Thresh,
                    Centroid, ref angle, HW);

            ROI = new Rectangle((int)(Centroid[0] - HW[0] / 2), (int)(Centroid[1] - HW[1] / 2), (int)HW[0], (int)HW[1]);
            Angle = angle;
            return true;
        }

        /// <summary>
        /// 复杂电路下先取得铜层灰度图，再取OutBox
        /// </summary>
        /// <param name="DIB"></param>
        /// <param name="Thresh"></param>
        /// <param name="LayerColor"></param>
        /// <param name="OutBox"></param>
        /// <param name="OutBoxAngle"></param>
        /// <param name="UseCUDA"></param>
        /// <returns></returns>
        public static bool getOutBoxDIB(Bitmap DIB, int Thresh, CopperLayerColor LayerColor, out Rectangle OutBox, out float OutBoxAngle, bool UseCUDA)
        {
            // Builds a temporary gray layer from the CopperLayerColor values, finds the box in it,
            // then disposes the layer.
            OutBox = Rectangle.Empty;
            OutBoxAngle = 0;
            if (DIB.PixelFormat != PixelFormat.Format24bppRgb)
            {
                m_strLastError = "输入图像必须为24位图片";
                return false;
            }

            Bitmap Mono = getLayerFromDIB(DIB, LayerColor.V1, LayerColor.V2, LayerColor.V3, LayerColor.Err1, LayerColor.Err2, LayerColor.Err3, UseCUDA);

            // After the format check passes, the method returns true whatever getOutBox produced
            // in OutBox and OutBoxAngle.
            if (Mono != null)
            {
                getOutBox(Mono, Thresh, out OutBox, out OutBoxAngle);
                Mono.Dispose();
            }

            return true;
        }

        /// <summary>
        /// Rotates (x, y) about the origin by angle degrees using the standard rotation matrix.
        /// Angles within 0.01 of zero leave the vector unchanged. For example, angle 90 turns (1,
        /// 0) into (0, 1), up to rounding.
        /// </summary>
        private static void RotateVector(ref double x, ref double y, double angle)
        {
            if (Math.Abs(angle) > 0.01f)
            {
                // Converts degrees to radians for Math.Sin and Math.Cos.
                double ang = angle / 180 * Math.PI;

                // The originals are saved because x is overwritten before y is computed from the
                // old x.
                double oldx = x;
                double oldy = y;

                double sinVal = Math.Sin(ang);
                double cosVal = Math.Cos(ang);

                x = cosVal * oldx - sinVal * oldy;

                y = sinVal * oldx + cosVal * oldy;
            }
        }

        /// <summary>
        /// 同一对象，转换OutBox坐标为Global坐标
        /// </summary>
        /// <param name="OutBox"></param>
        /// <param name="OutBoxAngle"></param>
        /// <param name="ROI">同一对象在Outbox坐标内的矩形</param>
        /// <param name="ROIAngle">同一对象的旋转角度</param>
        public static void transformROI_OutBox2Global(Rectangle OutBox, float OutBoxAngle, ref Rectangle ROI, ref float ROIAngle)
        {
            // Works on centres. The ROI centre is taken relative to the OutBox centre in box-local
            // coordinates, rotated by OutBoxAngle, then placed around the OutBox centre in global
            // space.
            double x = ROI.X + ROI.Width / 2.0f;
            double y = ROI.Y + ROI.Height / 2.0f;
            double cx = OutBox.X + OutBox.Width / 2.0f;
            double cy = OutBox.Y + OutBox.Height / 2.0f;

            // Subtracting half the OutBox size moves the local origin from the box corner to the
            // box centre.
            double[] tmp = new double[] { x - OutBox.Width / 2.0, y - OutBox.Height / 2.0 };
            RotateVector(ref tmp[0], ref tmp[1], OutBoxAngle);

            x = tmp[0] + cx;
            y = tmp[1] + cy;

            // Width and Height are kept, and only X and Y move, truncated to int. With angle 0,
            // OutBox (100,100,200,100) and ROI (10,20,20,10): the ROI centre (20,25) becomes
            // offset (-80,-25), then global centre (120,125), so the ROI lands at (110,120), just
            // shifted by the box origin.
            ROI.X = (int)(x - ROI.Width / 2.0f);
            ROI.Y = (int)(y - ROI.Height / 2.0f);
            // The ROI angle accumulates the box tilt, and transformROI_Global2OutBox subtracts it
            // back.
            ROIAngle += OutBoxAngle;
        }
        /// <summary>
        /// 同一对象，转换Global坐标为OutBox坐标
        /// </summary>
        /// <param name="OutBox"></param>
        /// <param name="OutBoxAngle"></param>
        /// <param name="ROI">同一对象在Global坐标内的矩形</param>
        /// <param name="ROIAngle">同一对象的旋转角度</param>
        public static void transformROI_Global2OutBox(Rectangle OutBox, float OutBoxAngle, ref Rectangle ROI, ref float ROIAngle)
        {
            // Inverse of transformROI_OutBox2Global: take the offset from the global box centre,
            // rotate by the negative angle, then shift by half the box size.
            double x = ROI.X + ROI.Width / 2.0f;
            double y = ROI.Y + ROI.Height / 2.0f;
            double cx = OutBox.X + OutBox.Width / 2.0f;
            double cy = OutBox.Y + OutBox.Height / 2.0f;

            double[] tmp = new double[] { x - cx, y - cy };
            RotateVector(ref tmp[0], ref tmp[1], -OutBoxAngle);

            // Continuing the earlier example, centre (120,125) gives offset (-80,-25), which
            // becomes (20,25) and ROI (10,20) again. With a non-zero angle, the int truncation on
            // each pass can shift the round trip by a pixel.
            x = tmp[0] + OutBox.Width / 2.0;
            y = tmp[1] + OutBox.Height / 2.0;

            ROI.X = (int)(x - ROI.Width / 2.0f);
            ROI.Y = (int)(y - ROI.Height / 2.0f);
            ROIAngle -= OutBoxAngle;
        }
        /// <summary>
        /// 取得图像中竖直黑线的坐标。
        /// </summary>
        /// <param name="linePos"></param>
        public static void GraspVertBlackLine(this IBitmapData sample, int lineWidth, out float[] linePos)
        {
            IntPtr Scan0 = sample.Scan0;
            int Width = sample.Width;
            int Stride = sample.Stride;
            int Height = sample.Height;
            // The native routine receives a 10-slot buffer and its length, and returns a count.
            // Only that many entries are copied, so zero hits give an empty linePos.
            float[] temp = new float[10];
            int ret = DllInvoke.graspVertBlackLine(Scan0, Width, Stride, Height, lineWidth, temp, temp.Length);
            linePos = new float[ret];
            for (int i = 0; i < ret; i++)
            {
                linePos[i] = temp[i];
            }

            return;
        }

        /// <summary>
        /// 扫图像，获取图像中的最亮值与最暗值
        /// </summary>
        public static ActionResultValue GetBrightDark(this IBitmapData sampleImage, out int darkness, out int brightness)
        {
            // Both outputs start at 0, so they stay zero if the native call throws.
            darkness = brightness = 0;
            try
            {
                DllInvoke.getBrightDarkDll(sampleImage.Scan0, sampleImage.Width, sampleImage.Stride, sampleImage.Height, out darkness, out brightness);
            }
            catch (Exception ex)
            {
                // Any exception is returned as a fault with code -99 and the message and exception
                // attached, rather than propagated. This includes a failure to load or bind the
                // native library.
                return ActionResultValue.CreateFault(-99, ex.Message, ex);
            }
            return ActionResultValue.OK;
        }

        /// <summary>
        /// 将image的亮度映射到自己的目标值，这样可以减弱或消除各张图像本身的亮度差异给后续处理带来的影响。
        /// </summary>
        /// <param name="maxAdjust">标定图像时，为防止普适参数过于偏向特例图像，可以缩小调节力度</param>
        public static ActionResultValue FitBrightness(IBitmapData sampleImage, int darkness, int brightness, int maxAdjust)
        {
            try
            {
                // Only Scan0 and the geometry are passed, so any change lands in sampleImage
                // itself. darkness and brightness are typically values read earlier with
                // GetBrightDark, and maxAdjust is forwarded unchanged.
                DllInvoke.fitBrightnessDll(sampleImage.Scan0, sampleImage.Width, sampleImage.Stride, sampleImage.Height, darkness, brightness, maxAdjust);
            }
            catch (Exception ex)
            {
                // Exceptions are converted the same way as in GetBrightDark, with code -99.
                return ActionResultValue.CreateFault(-99, ex.Message, ex);
            }
            return ActionResultValue.OK;
        }

        /// <summary>
        /// 消除竖条，用途：当图中多个平行矩形高度相同时，可以通过对比左右相邻矩形将中间去除。但是无法消除右侧最后一个边缘与背景之间的竖线。因为右侧没有比较对象了，所以无法知道哪儿是背景而哪儿是竖线。
        /// </summary>
        public static void RemoveVerLine(this IBitmapData gray)
        {
            // Extension method with no return value. Any result lands in the gray buffer itself.
            DllInvoke.removeVerLine(gray.Scan0, gray.Width, gray.Stride, gray.Height);
        }
    }
}
