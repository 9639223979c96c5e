/*
 * Declares P/Invoke bindings to native image routines, most of them exported by Utility.dll, with
 * no managed logic of their own. Each call goes straight into native code using the Cdecl
 * convention. Image data travels as raw IntPtr buffers, mostly described by width, stride and
 * height, so the caller owns that memory and must keep it valid for the whole call. Small int and
 * float arrays are pinned for the call and passed as bare pointers, so the native side can write
 * into them in place. Bools are sent as one byte.
 */
using System;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Utility
{
    /// <summary>
    /// 各种Dll的调用
    /// </summary>
    // ReSharper disable once InconsistentNaming
    public class DllInvoke
    {
        /// <summary>
        /// 返回更新时间
        /// </summary>
        [DllImport("FlawInspector.dll", EntryPoint = "getBuildTime", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr getBuildTime();

        /// <summary>
        /// 未知类型的缺陷查找
        /// </summary>
        [DllImport("FlawInspector.dll", EntryPoint = "findSuspectedFlaws", CallingConvention = CallingConvention.Cdecl)]
        // ReSharper disable once InconsistentNaming
        // ReSharper disable once UnusedMember.Local
        private static extern int findSuspectedFlaws(
            IntPtr puchGrayCAD, IntPtr puchMask, int nWidthCAD, int nStrideCAD, int nHeightCAD,
            IntPtr puchGraySample, IntPtr puchGraySample2, IntPtr puchSampleMask, int nWidthSample, int nStrideSample, int nHeightSample,
            int nSearchRange, int nMargin, float fMinMatch, int[] pnPosInCAD, ref float pfRepositionMatch, int nMergeRadius, int nSameTypeIgnoreRadius, int nMaskExpandTimes,
            [MarshalAs(UnmanagedType.I1)] bool bEnableSelectedMask, int[] pnBuff, int nLen, int[] SubOffset, [MarshalAs(UnmanagedType.I1)] bool bNoSearchAcc);

        /// <summary>
        /// 判断图像中是否存在缺陷
        /// </summary>
        [DllImport("FlawInspector.dll", EntryPoint = "inspect", CallingConvention = CallingConvention.Cdecl)]
        private static extern int inspect(
            IntPtr puchGrayCAD, IntPtr puchGrayMask, int nWidthCAD, int nStrideCAD, int nHeightCAD,
            IntPtr puchGraySample, int nWidthSample, int nStrideSample, int nHeightSample,
            int nPosInCADx, int nPosInCADy,
            byte[] puchLayerColorInfos, int nLayerNum,
            float[] pfParams, int nParamLen,
            float[] pfSuspectedFlaw, int nFlawNum,
            int nIgnoreRadius, int nMaxLineWidth, int[] pnBuff, int nLen, int[] SubOffset, [MarshalAs(UnmanagedType.I1)] bool bDisableBrokenShortAtHole,
            float[] pfLineExtParam, int nLineExtParamLen,
            int[] pnCADBlockPos2i, int[] pnDrillInfo, int nDrillNum,
            int nDrillDetect, int edgeExtendContrast);

        /// <summary>
        /// There is no output parameter and no return value, so the only visible effect can be on
        /// the bytes behind puchGray, which must match the width, stride and height passed.
        /// </summary>
        [DllImport("Utility.dll", EntryPoint = "monolize", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void monolizeDll(IntPtr puchGray, int nWidth, int nStride, int nHeight);

        /// <summary>
        /// Returns a float and also passes pfAngleSample by reference, so the caller's angle
        /// variable is both input and output. Both int arrays reach native code as pointers with no
        /// length, so their size must be what the native side expects.
        /// </summary>
        [DllImport("Utility.dll", EntryPoint = "adjustOutBoxOfSample", CallingConvention = CallingConvention.Cdecl)]
        internal static extern float adjustOutBoxOfSampleDll(IntPtr puchGraySample, int nWidthSample, int nStrideSample, int nHeightSample, int[] pnROIRectangleSample, ref float pfAngleSample, IntPtr puchGrayCAD, int nWidthCAD, int nStrideCAD, int nHeightCAD, int[] pnROIRectangleCAD, float fAngleCAD, int nPromotePrecise, int nMarginWidth, [MarshalAs(UnmanagedType.I1)] bool bUseCuda);

        /// <summary>
        /// Same parameter list and return type as adjustOutBoxOfSampleDll but bound to another
        /// export, so a call site can switch between the two without other changes.
        /// </summary>
        [DllImport("Utility.dll", EntryPoint = "adjustOutBoxOfSampleOld", CallingConvention = CallingConvention.Cdecl)]
        internal static extern float adjustOutBoxOfSampleOldDll(IntPtr puchGraySample, int nWidthSample, int nStrideSample, int nHeightSample, int[] pnROIRectangleSample, ref float pfAngleSample, IntPtr puchGrayCAD, int nWidthCAD, int nStrideCAD, int nHeightCAD, int[] pnROIRectangleCAD, float fAngleCAD, int nPromotePrecise, int nMarginWidth, [MarshalAs(UnmanagedType.I1)] bool bUseCuda);

        /// <summary>
        /// Everything here is input; the result comes back only as the float return value.
        /// </summary>
        [DllImport("Utility.dll", EntryPoint = "getMatchCoef", CallingConvention = CallingConvention.Cdecl)]
        internal static extern float getMatchCoefDll(IntPtr puchSample, int nWidthSample, int nStrideSample, int nHeightSample, IntPtr puchGrayCAD, int nWidthCAD, int nStrideCAD, int nHeightCAD, int[] pnROIRectangleCAD, float fAngleCAD, int nScaleSample, int nScaleCAD, float sizeDiffRatio);

        /// <summary>
        /// Void, with one buffer and an nOffset, so any effect lands in puchGraySample in place.
        /// </summary>
        [DllImport("Utility.dll", EntryPoint = "adjustBrightness", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void adjustBrightness(IntPtr puchGraySample, int nWidth, int nStride, int nHeight, int nOffset);

        /// <summary>
        /// Both buffers share a single width, stride and height, so the two images must have the
        /// same layout.
        /// </summary>
        [DllImport("Utility.dll", EntryPoint = "getBackBrightness", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int getBackBrightness(IntPtr puchGrayCAD, IntPtr puchGraySample, int nWidth, int nStride, int nHeight);

        /// <summary>
        /// The out ints need no initial value; the marshaller passes their addresses, and whatever
        /// the native code leaves there is what the caller gets.
        /// </summary>
        [DllImport("Utility.dll", EntryPoint = "getBrightDark", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void getBrightDarkDll(IntPtr puchGraySample, int nWidth, int nStride, int nHeight, out int pnDarkness, out int pnBrightness);

        /// <summary>
        /// Darkness and brightness come in the same order that getBrightDarkDll returns them, so
        /// that call's results can be passed straight in.
        /// </summary>
        [DllImport("Utility.dll", EntryPoint = "fitBrightness", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void fitBrightnessDll(IntPtr puchGraySample, int nWidth, int nStride, int nHeight, int nDarkness, int nBrightness, int nMaxAdjustValue);

        /// <summary>
        /// Unlike getSubGrayDll, neither buffer gets a stride here, and the sub-image is placed by
        /// integer sx, sy.
        /// </summary>
        [DllImport("Utility.dll", EntryPoint = "getSubDIB", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void getSubDIB(
            IntPtr puchDIB, int nWidth, int nHeight,
            IntPtr puchDIBSub, int nWidthSub, int nHeightSub,
            int sx, int sy);

        /// <summary>
        /// Differs from getSubDIB only in placing the sub-image by a centre and a float angle
        /// rather than by sx, sy.
        /// </summary>
        [DllImport("Utility.dll", EntryPoint = "getSubDIB1", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void getSubDIB1(
            IntPtr puchDIB, int nWidth, int nHeight,
            IntPtr puchDIBSub, int nWidthSub, int nHeightSub,
            int nCenX, int nCenY, float fAngle);

        /// <summary>
        /// pnRGB and pnColor3i are pinned for the call, so anything the native code writes into
        /// them is visible in the caller's arrays afterwards.
        /// </summary>
        [DllImport("Utility.dll", EntryPoint = "pickColor", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void pickColor(
            IntPtr puchDIB, int nWidth, int nStride, int nHeight,
            int nColorType,
            int nX, int nY, int nRadius,
            int[] pnRGB, int[] pnColor3i);

        /// <summary>
        /// 图片分层
        /// </summary>
        /// <param name="puchDIB">输入图片BGR</param>
        /// <param name="puchGray">输出灰度图片</param>
        /// <param name="nStrideGray">输出灰度图水平步幅</param>
        /// <param name="nV1">第一个通道的目标灰度</param>
        /// <param name="nV2">第二个通道的目标灰度</param>
        /// <param name="nV3">第三个通道的目标灰度</param>
        /// <param name="nColorType">目标颜色，比例1,比例2，比例3，0</param>
        /// <param name="nErr1">第一个通道的误差范围</param>
        /// <param name="nErr2">第二个通道的误差范围</param>
        /// <param name="nErr3">第三个通道的误差范围</param>
        /// <param name="bUseCuda">是否使用GPU</param>
        [DllImport("Utility.dll", EntryPoint = "getLayerFromDIB", CallingConvention = CallingConvention.Cdecl)]
        public static extern void getLayerFromDIBDll(
            IntPtr puchDIB, IntPtr puchGray,
            int nWidth, int nStrideGray, int nHeight,
            int nV1, int nV2, int nV3, int nColorType,
            int nErr1, int nErr2, int nErr3,
            [MarshalAs(UnmanagedType.I1)] bool bUseCuda);

        /// <summary>
        /// DIB转为二值图
        /// </summary>
        /// <param name="puchDIB">输入图片BGR</param>
        /// <param name="puchMono">输出二值图片</param>
        /// <param name="nStrideGray">输出二值图水平步幅</param>
        /// <param name="nChannel">输入图片通道</param>
        /// <param name="nThresh">阈值</param>
        [DllImport("Utility.dll", EntryPoint = "DIB2Mono", CallingConvention = CallingConvention.Cdecl)]
        public static extern void DIB2MonoDll(
            IntPtr puchDIB, IntPtr puchMono,
            int nWidth, int nStrideGray, int nHeight,
            int nChannel, int nThresh);

        /// <summary>
        /// The three histogram arrays are bare pointers without lengths, so each must be large
        /// enough for what the native side writes.
        /// </summary>
        [DllImport("Utility.dll", EntryPoint = "getDIBHistogram", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void getDIBHistogram(IntPtr puchDIB, int nWidth, int nStride, int nHeight,
            int nColorType,
            int[] pnHistogram1,
            int[] pnHistogram2,
            int[] pnHistogram3);

        /// <summary>
        /// Source and destination each get their own stride but share nWidth and nHeight.
        /// </summary>
        [DllImport("Utility.dll", EntryPoint = "Bayer2DIB", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Bayer2DIB(
            int nBayerType,
            IntPtr puchBayer, int nBayerStride,
            IntPtr puchDIB, int nDIBStride,
            int nWidth, int nHeight,
            [MarshalAs(UnmanagedType.I1)] bool bUseCuda);

        /// <summary>
        /// Same layout as Bayer2DIB plus nWhichChannel, with a single-channel gray buffer as
        /// destination.
        /// </summary>
        [DllImport("Utility.dll", EntryPoint = "Bayer2Gray", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Bayer2Gray(
            int nBayerType, int nWhichChannel,
            IntPtr puchBayer, int nBayerStride,
            IntPtr puchGray, int nGrayStride,
            int nWidth, int nHeight,
            [MarshalAs(UnmanagedType.I1)] bool bUseCuda);

        /// <summary>
        /// Only the gray output gets a stride; the input DIB is passed with width and height alone.
        /// </summary>
        [DllImport("Utility.dll", EntryPoint = "DIB2Gray", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DIB2Gray(
            int nWhichChannel,
            IntPtr puchDIB, 
            IntPtr puchGray,
            int nWidth, int nGrayStride, int nHeight,
            [MarshalAs(UnmanagedType.I1)] bool bUseCuda);

        /// <summary>
        /// Takes no arguments. Like every import here, the library is loaded and the export
        /// resolved on first call, so calling this early surfaces a DllNotFoundException or
        /// EntryPointNotFoundException early.
        /// </summary>
        [DllImport("Utility.dll", EntryPoint = "PrebuildCudaEnv", CallingConvention = CallingConvention.Cdecl)]
        internal static extern float PrebuildCudaEnvDll();

        /// <summary>
        /// pfCenter and pfWH are pinned float arrays and pfAngle goes by reference, so all three
        /// can carry values back; callers allocate the arrays first.
        /// </summary>
        [DllImport("Utility.dll", EntryPoint = "getOutBox", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void getOutBoxDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, int nThresh, float[] pfCenter, ref float pfAngle, float[] pfWH);

        /// <summary>
        /// Source and sub-image each carry their own width, stride and height, and the offset is
        /// integer sx, sy.
        /// </summary>
        [DllImport("Utility.dll", EntryPoint = "getSubGray", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void getSubGrayDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, IntPtr puchGraySub, int nWidthSub, int nStrideSub, int nHeightSub, int sx, int sy);

        /// <summary>
        /// Works on one buffer and a rectangle given by sx, sy, width and height, with no output
        /// parameter.
        /// </summary>
        [DllImport("Utility.dll", EntryPoint = "clearSubGray", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void clearSubGrayDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, int sx, int sy, int width, int height);

        /// <summary>
        /// Takes a float centre and angle like getSubDIB1, but on gray buffers that each have a
        /// stride.
        /// </summary>
        [DllImport("Utility.dll", EntryPoint = "getSubGray1", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void getSubGray1Dll(IntPtr puchGray, int nWidth, int nStride, int nHeight, IntPtr puchGraySub, int nWidthSub, int nStrideSub, int nHeightSub, float cenx, float ceny, float angle);

        /// <summary>
        /// Mixes both conventions: the DIB input has no stride, the gray output has one.
        /// </summary>
        [DllImport("Utility.dll", EntryPoint = "getSubGrayFromDIB", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void getSubGrayFromDIB(IntPtr puchDIB, int nWidth, int nHeight, IntPtr puchGraySub, int nWidthSub, int nStrideSub, int nHeightSub, int sx, int sy);

        /// <summary>
        /// The centre-and-angle counterpart of getSubGrayFromDIB, with the same stride rules.
        /// </summary>
        [DllImport("Utility.dll", EntryPoint = "getSubGrayFromDIB1", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void getSubGrayFromDIB1(IntPtr DIB, int nWidth, int nHeight, IntPtr puchGraySub, int nWidthSub, int nStrideSub, int nHeightSub, float cenx, float ceny, float angle);

        /// <summary>
        /// pfPos is pinned, so values the native code writes into it are read by the caller after
        /// the call, alongside the float return value.
        /// </summary>
        [DllImport("Utility.dll", EntryPoint = "findMark", CallingConvention = CallingConvention.Cdecl)]
        internal static extern float findMarkDll(IntPtr puchGraySrc, int nWidthSrc, int nStrideSrc, int nHeightSrc, IntPtr puchGrayTmpl, int nWidthTmpl, int nStrideTmpl, int nHeightTmpl, float[] pfPos, int nAcc);

        /// <summary>
        /// Identical to findMarkDll plus ref pfGlobalMatch, which adds a second float result
        /// written back to the caller's variable.
        /// </summary>
        [DllImport("Utility.dll", EntryPoint = "findMarkDetail", CallingConvention = CallingConvention.Cdecl)]
        internal static extern float findMarkDetailDll(IntPtr puchGraySrc, int nWidthSrc, int nStrideSrc, int nHeightSrc, IntPtr puchGrayTmpl, int nWidthTmpl, int nStrideTmpl, int nHeightTmpl, float[] pfPos, int nAcc, ref float pfGlobalMatch);

        /// <summary>
        /// Shares findMarkDll's exact parameter list and return type but binds to a different
        /// export.
        /// </summary>
        [DllImport("Utility.dll", EntryPoint = "findMarkDetailTemplateHaveMask", CallingConvention = CallingConvention.Cdecl)]
        internal static extern float findMarkDetailTemplateHaveMaskDll(IntPtr puchGraySrc, int nWidthSrc, int nStrideSrc, int nHeightSrc, IntPtr puchGrayTmpl, int nWidthTmpl, int nStrideTmpl, int nHeightTmpl, float[] pfPos, int nAcc);

        /// <summary>
        /// Public, unlike most imports here, so code outside the assembly can call it; destination
        /// comes first, source second.
        /// </summary>
        [DllImport("Utility.dll", EntryPoint = "scaleSmallNearestGray", CallingConvention = CallingConvention.Cdecl)]
        public static extern void scaleSmallNearestGrayDll(
            IntPtr puchGrayDst, int nWidthDst, int nStrideDst, int nHeightDst,
            IntPtr puchGraySrc, int nWidthSrc, int nStrideSrc, int nHeightSrc,
            int nScale);

        /// <summary>
        /// The destination is a gray buffer while the source is a DIB with its own stride; the
        /// order of arguments matches scaleSmallNearestGrayDll.
        /// </summary>
        [DllImport("Utility.dll", EntryPoint = "scaleSmallNearestDIB2Gray", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void scaleSmallNearestDIB2GrayDll(
            IntPtr puchGrayDst, int nWidthDst, int nStrideDst, int nHeightDst,
            IntPtr puchDIBSrc, int nWidthSrc, int nStrideSrc, int nHeightSrc,
            int nScale);

        /// <summary>
        /// Both sides are DIB buffers, each with its own stride.
        /// </summary>
        [DllImport("Utility.dll", EntryPoint = "scaleSmallNearestDIB", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void scaleSmallNearestDIBDll(
            IntPtr puchDIBDst, int nWidthDst, int nStrideDst, int nHeightDst,
            IntPtr puchDIBSrc, int nWidthSrc, int nStrideSrc, int nHeightSrc,
            int nScale);

        /// <summary>
        /// The C# name differs from the export name negGray; the loader looks up EntryPoint, so
        /// only the C# name can be renamed freely.
        /// </summary>
        [DllImport("Utility.dll", EntryPoint = "negGray", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void inverseGrayDll(IntPtr puchGray, int nWidth, int nStride, int nHeight);

        /// <summary>
        /// Because of MarshalAs I1, bFlipHer is sent as a one-byte bool rather than the default
        /// four-byte BOOL.
        /// </summary>
        [DllImport("Utility.dll", EntryPoint = "flip", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void flipDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, [MarshalAs(UnmanagedType.I1)] bool bFlipHer);

        /// <summary>
        /// Source and destination each take their own start row, while nRowNum and fLiftPix are
        /// given once for both.
        /// </summary>
        [DllImport("Utility.dll", EntryPoint = "skewVerticalGray", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void skewVerticalGrayDll(
            IntPtr puchGraySrc, int nWidthSrc, int nStrideSrc, int nHeightSrc, int nStartRowSrc, int nRowNum, float fLiftPix,
            IntPtr puchGrayDst, int nWidthDst, int nStrideDst, int nHeightDst, int nStartRowDst, [MarshalAs(UnmanagedType.I1)] bool bUseCuda);

        /// <summary>
        /// Same parameter order as skewVerticalGrayDll, on DIB buffers.
        /// </summary>
        [DllImport("Utility.dll", EntryPoint = "skewVerticalDIB", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void skewVerticalDIBDll(
            IntPtr puchDIBSrc, int nWidthSrc, int nStrideSrc, int nHeightSrc, int nStartRowSrc, int nRowNum, float fLiftPix,
            IntPtr puchDIBDst, int nWidthDst, int nStrideDst, int nHeightDst, int nStartRowDst, [MarshalAs(UnmanagedType.I1)] bool bUseCuda);

        /// <summary>
        /// Only the gray side gets a stride; the BGRA buffer is passed without one.
        /// </summary>
        [DllImport("Utility.dll", EntryPoint = "Gray8ToBGRA", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Gray8ToBGRADll(IntPtr puchGray, IntPtr puchBGRA, int nWidth, int nStrideGray, int nHeight);

        /// <summary>
        /// Void and in place on puchMono; nErodeTimes is a plain int passed through.
        /// </summary>
        [DllImport("Utility.dll", EntryPoint = "erode", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void erodeDll(IntPtr puchMono, int nWidth, int nStride, int nHeight, int nErodeTimes);

        /// <summary>
        /// Has exactly the same signature as erodeDll, parameter name included, so swapping one for
        /// the other at a call site still compiles.
        /// </summary>
        [DllImport("Utility.dll", EntryPoint = "expand", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void expandDll(IntPtr puchMono, int nWidth, int nStride, int nHeight, int nErodeTimes);

        /// <summary>
        /// The only settings are two int sizes, convex first, then concave.
        /// </summary>
        [DllImport("Utility.dll", EntryPoint = "cutCornor", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void cutCornorDll(IntPtr puchMono, int nWidth, int nStride, int nHeight, int nConvexCornerSize, int nConcaveCornerSize);

        /// <summary>
        /// The return attribute makes the marshaller read the native result as a one-byte bool;
        /// without it the default four-byte BOOL would be read.
        /// </summary>
        [DllImport("Utility.dll", EntryPoint = "isBlank", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool isBlankDll(IntPtr puchDIB, int nWidth, int nStride, int nHeight, int nThresh);

        /// <summary>
        /// Takes nothing and returns nothing, so its outcome can only show as a side effect or an
        /// exception.
        /// </summary>
        [DllImport("Utility.dll", EntryPoint = "Validate", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ValidateDll();

        /// <summary>
        /// Unlike most array parameters here, pfPosBuff comes with its length nBuffLen, and an int
        /// comes back as the return value.
        /// </summary>
        [DllImport("Utility.dll", EntryPoint = "graspVertBlackLine", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int graspVertBlackLine(IntPtr puchImg, int nWidth, int nStride, int nHeight, int nLineWidth, float[] pfPosBuff, int nBuffLen);

        /// <summary>
        /// Void and in place on puchMono, with the same geometry arguments as erodeDll.
        /// </summary>
        [DllImport("Utility.dll", EntryPoint = "removeVerLine", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void removeVerLine(IntPtr puchMono, int nWidth, int nStride, int nHeight);
    }
}
