/*
 * Wraps a native QR scanning library for 8-bit grayscale bitmaps. The scan and scanExt wrappers
 * lock the bitmap's pixels and pass the raw buffer to the native decoder. They then parse its
 * UTF-8 reply, made of <Result> blocks holding <Text> and <Position> parts, into Code values.
 * scanLBTQRCode chains the steps: it blurs a clone, runs scanExt to find codes, turns each code's
 * corners into a square region, then hands the original pixels and those regions to a native
 * precise scan that fills five floats per code. Managed-side failures are reported through the
 * shared static LastError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;
namespace SysaLix.SuperQRCode
{
    public  class Caller
    {
        //DLL返回bool值时，要写MarshalAs，C#对应方法返回值为bool
        [DllImport("LBTQRCode.dll", EntryPoint = "scan", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static  extern bool scan(IntPtr puchGray, int nWidth, int nStride, int nHeight,
                                byte[] szBuff, int nBuffLen);

        /// <summary>
        /// Same as scan but with an extra nTryDeg integer passed through unchanged; scanExt(Bitmap,
        /// ...) forwards its TryDeg here.
        /// </summary>
        [DllImport("LBTQRCode.dll", EntryPoint = "scanExt", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static  extern bool scanExt(IntPtr puchGray, int nWidth, int nStride, int nHeight, int nTryDeg,
                                byte[] szBuff, int nBuffLen);

        /// <summary>
        /// Blurs the 8-bit pixels in place, so callers that need the original must pass a locked
        /// copy.
        /// </summary>
        [DllImport("LBTQRCode1.dll", EntryPoint = "FastBlurGray8", CallingConvention = CallingConvention.Cdecl)]
        extern public static void FastBlurGray8(IntPtr puchGray8, int nWidth, int nStride, int nHeight,
                                int nRadius/*radius越大越模糊*/);

        /// <summary>
        /// Reads nROINum regions of four ints and writes five floats per found code into
        /// pfResult5f; the return value is how many codes were written.
        /// </summary>
        [DllImport("LBTQRCode1.dll", EntryPoint = "scanPreciseWithROIs", CallingConvention = CallingConvention.Cdecl)]
        static extern int scanPreciseWithROIsDll(IntPtr puchGray8, int nWidth, int nStride, int nHeight,
                                int[] pnROIs4i,//四整数一ROI：左上顶点x,y顶点y宽高大小均为像素
                                float[] pfResult5f,//五浮点数一QR信息：像素x,y;真实x,y;单点尺寸
                                int nROINum);
        [DllImport("LBTQRCode.dll", EntryPoint ="buildEnv", CallingConvention = CallingConvention.Cdecl)]
        extern static void buildEnvDll();
        public static void buildEnv()
        {
            buildEnvDll();
        }
        /// <summary>
        /// One decoded code: its text and the corner points parsed from the reply.
        /// </summary>
        public struct Code
        {
            public String Content;
            /// <summary>
            /// Holds one entry per ';'-separated item of the &lt;Position&gt; part; items that are
            /// not exactly an x,y pair stay Point.Empty.
            /// </summary>
            public Point[] Verts;
        }
        /*识别失败返回false并且Code为空数组
         *Gray要求8位灰度*/
        public static bool scan(Bitmap Gray, out Code[] Result)
        {
            // Set first so the out parameter holds an empty array on the early pixel-format
            // return.
            Result = new Code[0];
            // Only 8bpp indexed bitmaps are accepted, matching the one-byte-per-pixel buffer
            // handed to the native side.
            if (Gray.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "仅支持8位灰度图像";
                return false;
            }
            // Fixed 10240-byte reply buffer; its length is passed so the native side knows the
            // capacity.
            int BuffLen = 10240;
            byte[] ResBuff = new byte[BuffLen];
            BitmapData srcData = Gray.LockBits(
                                    new Rectangle(0, 0, Gray.Width, Gray.Height),
                                    ImageLockMode.ReadWrite,
                                    Gray.PixelFormat);
            // Stride is passed separately because rows in a locked bitmap can be padded past Width
            // bytes.
            bool Suc = scan(srcData.Scan0, srcData.Width, srcData.Stride, srcData.Height, ResBuff, BuffLen);
            Gray.UnlockBits(srcData);

            // The whole buffer is decoded, trailing zero bytes included; parsing below looks only
            // for tags, so those bytes are never matched.
            String sResBuff = Encoding.GetEncoding("utf-8").GetString(ResBuff);
            List<Code> codes = new List<Code>();
            Code code;
            while (true)
            {
                // Each pass cuts the first <Result>...</Result> block out of sResBuff, so the loop
                // ends when none is left, and an empty reply yields no codes.
                String sRes = getAndRemoveBody(ref sResBuff, "<Result>", "</Result>");
                if (sRes.Length <= 0)
                    break;

                code.Content = getBody(sRes, "<Text>", "</Text>", 0);
                // Example: "<Position>10.6,20.2;30,40</Position>" gives two items, and the casts
                // below truncate them to (10,20) and (30,40).
                String[] poss = getBody(sRes, "<Position>", "</Position>", 0).Split(';');
                code.Verts = new Point[poss.Length];
                for (int i = 0; i < poss.Length; ++i)
                {
                    String[] xy = poss[i].Split(',');
                    // An empty or malformed item, such as the one after a trailing ';', fails this
                    // check and keeps its slot as Point.Empty, so indexes stay aligned.
                    if (xy.Length == 2)
                    {
                        code.Verts[i].X = (int)float.Parse(xy[0]);
                        code.Verts[i].Y = (int)float.Parse(xy[1]);
                    }
                    else
                        code.Verts[i] = Point.Empty;
                }
                codes.Add(code);
            }
            // Result holds whatever the buffer contained regardless of Suc; only Suc decides the
            // return value.
            Result = codes.ToArray();
            return Suc;
        }
        /// <summary>
        /// Same flow as scan(Bitmap, ...), except that TryDeg is forwarded to the native scanExt.
        /// </summary>
        public static bool scanExt(Bitmap Gray, int TryDeg, out Code[] Result)
        {
            Result = new Code[0];
            if (Gray.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "仅支持8位灰度图像";
                return false;
            }
            int BuffLen = 10240;
            byte[] ResBuff = new byte[BuffLen];
            BitmapData srcData = Gray.LockBits(
                                    new Rectangle(0, 0, Gray.Width, Gray.Height),
                                    ImageLockMode.ReadWrite,
                                    Gray.PixelFormat);
            bool Suc = scanExt(srcData.Scan0, srcData.Width, srcData.Stride, srcData.Height, TryDeg, ResBuff, BuffLen);
            Gray.UnlockBits(srcData);

            String sResBuff = Encoding.GetEncoding("utf-8").GetString(ResBuff);
            List<Code> codes = new List<Code>();
            Code code;
            while (true)
            {
                String sRes = getAndRemoveBody(ref sResBuff, "<Result>", "</Result>");
                if (sRes.Length <= 0)
                    break;

                code.Content = getBody(sRes, "<Text>", "</Text>", 0);
                String[] poss = getBody(sRes, "<Position>", "</Position>", 0).Split(';');
                code.Verts = new Point[poss.Length];
                for (int i = 0; i < poss.Length; ++i)
                {
                    String[] xy = poss[i].Split(',');
                    if (xy.Length == 2)
                    {
                        code.Verts[i].X = (int)float.Parse(xy[0]);
                        code.Verts[i].Y = (int)float.Parse(xy[1]);
                    }
                    else
                        code.Verts[i] = Point.Empty;
                }
                codes.Add(code);
            }
            Result = codes.ToArray();
            return Suc;
        }
        /// <summary>
        /// Returns the text between the first head tag and the first tail tag, and removes both
        /// tags and that text from str. Example:
        /// "&lt;Result&gt;A&lt;/Result&gt;&lt;Result&gt;B&lt;/Result&gt;" returns "A" and leaves
        /// "&lt;Result&gt;B&lt;/Result&gt;". If the head tag is missing, or the first tail tag
        /// comes before it, it returns "" and str is unchanged.
        /// </summary>
        private static String getAndRemoveBody(ref String str, String strHeadTag, String strTailTag)
        {
            String sBody = "";
            int nHeadTagPos = str.IndexOf(strHeadTag);
            int nTailTagPos = str.IndexOf(strTailTag);
            if ((nHeadTagPos < nTailTagPos) &&
                  (nHeadTagPos >= 0) &&
                  (nTailTagPos < str.Length))
            {
                sBody = str.Substring(nHeadTagPos + strHeadTag.Length, nTailTagPos - nHeadTagPos - strHeadTag.Length);
                str = str.Remove(nHeadTagPos, nTailTagPos - nHeadTagPos + strTailTag.Length);
            }
            return sBody;
        }
        /// <summary>
        /// Returns the body of the tag pair at index nTagPos (0 is the first) without changing str,
        /// or "" when a tag is missing.
        /// </summary>
        private static String getBody(String str, String strHeadTag, String strTailTag, int nTagPos = 0)
        {
            String strBody = "";
            int nStart = 0;
            int nHeadTagPos = str.IndexOf(strHeadTag, nStart);
            nStart = nHeadTagPos;
            if (nHeadTagPos < 0)
                return strBody;
            int nTailTagPos = str.IndexOf(strTailTag, nStart);
            nStart = nTailTagPos;
            if (nTailTagPos < 0)
                return strBody;
            // Each extra step searches from the previous tail position onward, so nTagPos 1 skips
            // the first pair and returns the second.
            for (int i = 0; i < nTagPos; i++)
            {
                nHeadTagPos = str.IndexOf(strHeadTag, nStart);
                nStart = nHeadTagPos;
                if (nHeadTagPos < 0)
                    return strBody;
                nTailTagPos = str.IndexOf(strTailTag, nStart);
                nStart = nTailTagPos;
                if (nTailTagPos < 0)
                    return strBody;

            }
            if ((nHeadTagPos < nTailTagPos) &&
                  (nHeadTagPos >= 0) &&
                  (nTailTagPos < str.Length))
            {
                strBody = str.Substring(nHeadTagPos + strHeadTag.Length, nTailTagPos - nHeadTagPos - strHeadTag.Length);
            }
            return strBody;
        }
        /// <summary>
        /// Shared by every caller and thread; it holds only the last message written and is not
        /// cleared by a successful call.
        /// </summary>
        public static string LastError { get; set; } = "";
        public struct LBTQRCode
        {
            public PointF Pix;//条码中心的像素坐标
            public PointF Physical;//条码中心的物理坐标，单位且两个方向同步依照：mm/(个Code元素）
            public float DotInteval;//条内两个码元距离，同上单位
        }
        /// <summary>
        /// Serializes only the scanExt step of scanLBTQRCode; the blur and the precise scan run
        /// outside the lock.
        /// </summary>
        private static object s_LockerForSuper = new object();
        /// <summary>
        /// Returns true once the precise scan runs, even if it found nothing; returns false only
        /// when the format check or scanExt fails.
        /// </summary>
        public static bool scanLBTQRCode(Bitmap Gray8/*8位灰度图*/, int TryDeg/*0、1、2*/, out LBTQRCode[] Result/*Gray8的条码位置和尺寸*/)
        {
            Result = new LBTQRCode[0];
            if (Gray8.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "输入图片必须为8位灰度";
                return false;
            }
            //模糊(control qrcode without quiet area)
            Bitmap img = (Bitmap)Gray8.Clone();
            // The blur works on a clone, so Gray8 keeps its original pixels for the precise scan
            // later.
            BitmapData src = img.LockBits(
                        new Rectangle(0, 0, img.Width, img.Height),
                        ImageLockMode.ReadWrite,
                        img.PixelFormat);
            FastBlurGray8(src.Scan0, src.Width, src.Stride, src.Height, 2);
            img.UnlockBits(src);

            Code[] QRCodes;
            lock (s_LockerForSuper)
            {
                // On failure the clone is disposed here and no regions are built.
                if (!scanExt(img, TryDeg, out QRCodes))
                {
                    LastError = Caller.LastError;
                    img.Dispose();
                    return false;
                }
            }
            img.Dispose();
            // Room for five floats per coarse code; the native call may fill fewer.
            float[] pfResult5f = new float[QRCodes.Length * 5];
            int[] pnROIs4i = new int[QRCodes.Length * 4];
            for (int i = 0; i < QRCodes.Length; ++i)
            {
                // XMin starts at the width and XMax at 0 so any corner replaces them; for Y, YMax
                // starts at the height and ends as the smallest Y, while YMin starts at 0 and ends
                // as the largest.
                int XMin = Gray8.Width;
                int XMax = 0;
                int YMin = 0;
                int YMax = Gray8.Height;
                for (int p = 0; p < QRCodes[i].Verts.Length; ++p)
                {
                    int ptX = QRCodes[i].Verts[p].X;
                    int ptY = QRCodes[i].Verts[p].Y;
                    if (ptX < XMin) XMin = ptX;
                    if (ptX > XMax) XMax = ptX;
                    if (ptY < YMax) YMax = ptY;
                    if (ptY > YMin) YMin = ptY;
                }
                // Half the side of a square ROI centered on the corners' box, taken as the mean of
                // box width and height. Example: corners (100,50),(200,60),(190,150),(90,140) give
                // x 90..200 and y 50..150, so nMaxWH=(110+100)/2=105, center (145,100), and the
                // ROI is x=40, y=-5, 210 by 210.
                int nMaxWH = (XMax - XMin + YMin - YMax) / 2;
                int nX = ((XMax + XMin) / 2);
                int nY = ((YMin + YMax) / 2);

                pnROIs4i[i * 4] = nX - nMaxWH;
                pnROIs4i[i * 4 + 1] = nY - nMaxWH;
                pnROIs4i[i * 4 + 2] = nMaxWH * 2;
                pnROIs4i[i * 4 + 3] = nMaxWH * 2;
            }
            //对Gray8输入图片的ROI进行二维码识别      

            BitmapData srcData = Gray8.LockBits(
                    new Rectangle(0, 0, Gray8.Width, Gray8.Height),
                    ImageLockMode.ReadWrite,
                    Gray8.PixelFormat);
            //识别条码图片中的多个条码，ROI用输入参数。给出对应的条码信息
            int GotNum = scanPreciseWithROIsDll(srcData.Scan0, srcData.Width, srcData.Stride, srcData.Height,
                                   pnROIs4i,//四整数一ROI：左上顶点x,y顶点y宽高大小均为像素
                                   pfResult5f,//五浮点数一QR信息：像素x,y;真实x,y;单点尺寸
                                   QRCodes.Length);
            Gray8.UnlockBits(srcData);
            // Only the first GotNum five-float groups are read: pixel x, y, then physical x, y,
            // then dot interval.
            Result = new LBTQRCode[GotNum];
            for (int p = 0; p < GotNum; ++p)
            {
                Result[p].Pix.X = pfResult5f[p * 5];
                Result[p].Pix.Y = pfResult5f[p * 5 + 1];
                Result[p].Physical.X = pfResult5f[p * 5 + 2];
                Result[p].Physical.Y = pfResult5f[p * 5 + 3];
                Result[p].DotInteval = pfResult5f[p * 5 + 4];
            }
            return true;
        }
    }
}
