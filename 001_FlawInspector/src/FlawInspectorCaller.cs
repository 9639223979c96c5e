/*
 * Declares the managed side of calls into the native FlawInspector.dll: flaw-type codes, structs
 * for inspection thresholds, suspected-flaw records, polygons and copper layer colours, and the
 * P/Invoke entry points. InspectParams flattens its thresholds into a positional float array with
 * GetParamsArray, and its per-line-width records into a packed float array with
 * GetLineParamsArray. Both arrays have the same form as the Single[] parameters of
 * DllInvoke.inspect. LayerColorSet serialises its colours into a byte buffer that ends with a
 * count byte. Image buffers cross the boundary as raw IntPtr pointers that the caller allocates
 * and keeps alive for the call, while int[] and Single[] arguments are marshalled by the runtime.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using SysaLix.Common;
using Utility;

namespace FlawInspector
{
    /// <summary>
    /// Every member has an explicit value, so reordering members does not change the codes. The
    /// codes are not contiguous: 0–19, 23–30, 180/190, 200/201/210/211/220/221 and 1401–1404.
    /// </summary>
    public enum FlawType
    {
        正常 = 0,                   //正常
        开路 = 1,                   //开路
        短路 = 2,                   //短路
        线路针孔 = 3,                 //线路针孔
        铜面针孔 = 4,                 //铜面针孔
        残铜 = 5,                   //残铜
        焊盘比例 = 6,                //焊盘比例
        焊盘大小 = 7,                //焊盘大小
        焊盘凸铜 = 8,                //焊盘凸铜
        焊盘缺口 = 9,                //焊盘缺口
        钻孔偏移 = 10,               //钻孔偏移
        钻孔破损 = 11,               //钻孔破损
        漏钻 = 12,                  //漏钻
        孔塞 = 13,                  //孔塞
        隔离圈凸铜 = 14,              //隔离圈凸铜
        隔离圈缺口 = 15,              //隔离圈缺口
        孔环凸铜 = 16,               //孔环凸铜
        孔环缺口 = 17,               //孔环缺口
        铜面缺口 = 18,               //铜面缺口
        铜面凸铜 = 19,               //铜面凸铜
        /*****独立类铜面付缺陷******/
        独立铜面缺口 = 180,           //独立铜面缺口
        独立铜面凸铜 = 190,           //独立铜面凸铜
        /*****SMT 或 4D厚铜测试使用****/
        线路缺口_比例 = 200,          //线路缺口_比例  ----- 既做SMT的缺口类型，也做线路的缺口类型排除法选择
        线路凸铜_比例 = 210,          //线路凸铜_比例  ----- 既做SMT的凸铜类型，也做线路的凸铜类型排除法选择
        /*****判断下拉列表专用，不返回给缺陷点****/
        线路缺口_像素 = 201,           //线路缺口_像素
        线路凸铜_像素 = 211,           //线路凸铜_像素
        线粗细_粗 = 220,            //线粗细_粗
        线粗细_细 = 221,            //线粗细_细

        最小线距 = 23,
        SMT缺口 = 24,
        SMT凸铜 = 25,
        SMT针孔 = 26,
        SMT粗细_比例 = 27,           //SMT粗细_比例  ------暂时测试使用
        SMT粗细_像素 = 28,           //SMT粗细_像素  ------暂时测试使用
        基板残铜 = 29,
        /*****隔离圈进行比例类型需求达到通用需求****/
        隔离圈比例大 = 1401,
        隔离圈比例小 = 1402,
        隔离圈大 = 1403,
        隔离圈小 = 1404,
        /*****微短类型物理逻辑定义，后期为实现物理排序需捆绑设置*****/
        微短 = 30,                  //微短
    };

    /// <summary>
    /// No layout attribute is given, so a C# struct keeps its default sequential field order: eight
    /// floats, then one int, then two more floats.
    /// </summary>
    public struct SuspectedFlaw
    {
        public float RelativeCADX;  //缺陷点相对于CAD坐标偏移x
        public float RelativeCADY;  //缺陷点相对于CAD坐标偏移y
        public float FlawX;
        public float FlawY;
        public float GlobalX;
        public float GlobalY;
        public float Reliability;
        public int BelongTo;
        public float RawSampleX;
        public float RawSampleY;
    }

    /// <summary>
    /// Pack = 1 with nine 4-byte floats makes each record exactly 36 bytes with no padding.
    /// GetLineParamsArray depends on this size being a multiple of 4 and on every field being a
    /// float.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct InspectLineParamsExt
    {
        public float LineWidth;
        public float Line_ConvexRatio;
        public float Line_ConcaveRatio;
        public float Line_ConvexPix;
        public float Line_ConcavePix;
        public float Line_HoleRatio;
        public float Line_WidthLargeRatio;
        public float Line_WidthSmallRatio;
        public float Line_DistanceSmallRatio;
    }

    public struct InspectParams
    {
        public float Line_ConvexRatio { get; set; }                 //线路凸起比例 Line_ConvexRatio
        public float Line_ConcaveRatio { get; set; }                //线路凹陷比例 Line_ConcaveRatio
        public float Line_ConvexPix { get; set; }                   //线路凸起像素 Line_ConvexPix
        public float Line_ConcavePix { get; set; }                  //线路凹陷像素 Line_ConcavePix
        public float Line_HoleRatio { get; set; }                   //线路针孔比例 Line_HoleRatio
        public float Line_WidthLargeRatio { get; set; }            //线路毛刺比例 Line_WidthLargeRatio
        public float Line_WidthSmallRatio { get; set; }            //线路划伤比例 Line_WidthSmallRatio
        public float Line_DistanceSmallRatio { get; set; }          //最小线距比例 Line_DistanceSmallRatio
        public float ResidualLength { get; set; }                   //残铜长度 ResidualLength
        public float Circles_CenDistanceRatio { get; set; }        //圆心距比例 Circles_CenDistanceRatio
        public float Pad_Convex { get; set; }                       //焊盘凸铜 Pad_Convex
        public float Pad_Concave { get; set; }                      //焊盘凹陷 Pad_Concave
        public float Pad_Radius { get; set; }                       //焊盘半径 Pad_Radius
        public float Pad_RadiusRatio { get; set; }                      //焊盘半径比例 Pad_RadiusRatio
        public float LargeArea_Convex { get; set; }                 //独立铜面凸铜 LargeArea_Convex
        public float LargeArea_Concave { get; set; }                //独立铜面凹陷 LargeArea_Concave
        public float LargeArea_Hole { get; set; }                   //独立铜面孔洞 LargeArea_Hole
        public float DrillHole_offset { get; set; }                 //钻孔偏移 DrillHole_offset
        public float DrillHoleDamage_Angle { get; set; }                 //危害角度 IgnoreRangeAngle
        public float IsoStall_Convex { get; set; }                  //隔离圈凸铜
        public float IsoStall_Concave { get; set; }                 //隔离圈缺口
        public float Ring_Convex { get; set; }                      //孔环凸铜
        public float Ring_Concave { get; set; }                     //孔环凹陷

        /*******基板新增参数*******/
        public float Base_ResidualLength { get; set; }              //残铜长度 ResidualLength

        /*******SMT过孔新增参数*******/
        public float SMT_ConvexPix { get; set; }                    //SMT_凸铜像素 SMT_ConvexPix
        public float SMT_ConcavePix { get; set; }                   //SMT_缺口像素 SMT_ConcavePix
        public float SMT_HoleLength { get; set; }                   //针孔长度 SMT_HoleLength
        public float SMT_Radius { get; set; }                       //SMT过孔半径 SMT_Radius
        public float SMT_RadiusRatio { get; set; }                      //SMT过孔半径比例 SMT_RadiusRatio

        /*******独立焊环，独立隔离圈新增参数*******/
        public float IsoStall_LargeRatio { get; set; }              //隔离圈比例大
        public float IsoStall_SmallRatio { get; set; }              //隔离圈比例小
        public float IsoStall_LargePix { get; set; }                //隔离圈像素大
        public float IsoStall_SmallPix { get; set; }                //隔离圈像素小

        /*******独立铜面与线路分离判断*******/
        public float LargeArea_Convex_Isolate { get; set; }         //独立铜面凸铜_分离判断
        public float LargeArea_Concave_Isolate { get; set; }        //独立铜面凹陷_分离判断

        public float AlmostShortDis { get; set; }

        /// <summary>
        /// Each value is identified only by its position in the returned array. There are 36 slots,
        /// in declaration order, ending with AlmostShortDis. Inserting or reordering an entry
        /// shifts the meaning of every later slot, so a new property must go where the consumer of
        /// the array expects it.
        /// </summary>
        public Single[] GetParamsArray()
        {
            return new Single[]
            {
                Line_ConvexRatio,
                Line_ConcaveRatio,
                Line_ConvexPix,
                Line_ConcavePix,
                Line_HoleRatio,
                Line_WidthLargeRatio,
                Line_WidthSmallRatio,
                Line_DistanceSmallRatio,
                ResidualLength,
                Circles_CenDistanceRatio,
                Pad_Convex,
                Pad_Concave,
                Pad_Radius,
                Pad_RadiusRatio,
                LargeArea_Convex,
                LargeArea_Concave,
                LargeArea_Hole,
                DrillHole_offset,
                DrillHoleDamage_Angle,
                IsoStall_Convex,
                IsoStall_Concave,
                Ring_Convex,
                Ring_Concave,
                Base_ResidualLength,
                SMT_ConvexPix,
                SMT_ConcavePix,
                SMT_HoleLength,
                SMT_Radius,
                SMT_RadiusRatio,
                IsoStall_LargeRatio,
                IsoStall_SmallRatio,
                IsoStall_LargePix,
                IsoStall_SmallPix,
                LargeArea_Convex_Isolate,
                LargeArea_Concave_Isolate,
                AlmostShortDis
            };
        }

        /// <summary>
        /// Null or empty means no line-width records. GetLineParamsArray then returns an empty
        /// array and len 0.
        /// </summary>
        public InspectLineParamsExt[] LineParamsExt;  //线宽扩展参数
        /// <summary>
        /// The out parameter len is the number of records, not the number of floats. Each record
        /// adds nine floats. For example, 3 records give sizeof 36 × 3 / 4 = 27 floats.
        /// </summary>
        public unsafe Single[] GetLineParamsArray(out int len)
        {
            len = 0;
            // The empty case returns early because &LineParamsExt[0] below would throw on an empty
            // array.
            if (LineParamsExt == null || LineParamsExt.Length < 1)
                return Array.Empty<Single>();

            len = LineParamsExt.Length;
            // The float count is derived from the struct's byte size divided by 4 bytes per float,
            // so the destination holds exactly the bytes of all records.
            Single[] pfLineExtParam = new Single[sizeof(InspectLineParamsExt) * LineParamsExt.Length / 4];
            // Both arrays are pinned so the GC cannot move them while raw pointers to them are in
            // use.
            fixed (void* psrc = &LineParamsExt[0])
            {
                fixed (void* pdst = &pfLineExtParam[0])
                {
                    var srcSpan = new System.Span<InspectLineParamsExt>(psrc, LineParamsExt.Length);
                    // The float buffer is viewed as a span of records, so CopyTo moves whole
                    // records byte for byte. Each record's fields land in consecutive floats in
                    // declaration order.
                    var dstSpan = new System.Span<InspectLineParamsExt>(pdst, LineParamsExt.Length);
                    srcSpan.CopyTo(dstSpan);
                }
            }
            return pfLineExtParam;
        }
    }

    public struct Poly
    {
        public Point[] Verts;
        /// <summary>
        /// Allocates a new array and copies each Point into it. Point is a struct, so the copy
        /// shares no storage with other.Verts. A null other.Verts throws when its Length is read.
        /// Because Poly is a struct, the new array is stored only in the variable this method is
        /// called on.
        /// </summary>
        public void copyFrom(Poly other)
        {
            Verts = new Point[other.Verts.Length];
            for (int i = 0; i < Verts.Length; i++)
            {
                Verts[i] = other.Verts[i];
            }
        }
    }

    public readonly struct LayerColorSet
    {
        /// <summary>
        /// With params, calling the constructor with no arguments yields an empty array, not null.
        /// A default(LayerColorSet) still has Colors null, and GetBytes would throw on it.
        /// </summary>
        public LayerColorSet(params CopperLayerColor[] colors)
        {
            Colors = colors;
        }

        public CopperLayerColor[] Colors { get; }

        /// <summary>
        /// The buffer holds 7 bytes per colour (ID, V1–V3, Err1–Err3) plus one trailing count byte.
        /// For example, 2 colours give 2 × 7 + 1 = 15 bytes, with buf[14] = 2. An empty set gives a
        /// single byte 0.
        /// </summary>
        public byte[] GetBytes()
        {
            int num = Colors.Length;
            // Entries past 255 are dropped so the count still fits in the one trailing byte.
            if (num > 255) num = 255;
            byte[] buf = new byte[num * 7 + 1];
            for (int n = 0; n < num; n++)
            {
                buf[n * 7] = Colors[n].ID;
                buf[n * 7 + 1] = Colors[n].V1;
                buf[n * 7 + 2] = Colors[n].V2;
                buf[n * 7 + 3] = Colors[n].V3;
                buf[n * 7 + 4] = Colors[n].Err1;
                buf[n * 7 + 5] = Colors[n].Err2;
                buf[n * 7 + 6] = Colors[n].Err3;
            }
            buf[buf.Length - 1] = (byte)num;
            return buf;
        }
    }

    /// <summary>
    /// Every import uses the Cdecl convention. The runtime passes each int[] and Single[] argument
    /// as a pointer to its elements. Each IntPtr must point to memory that stays valid until the
    /// call returns.
    /// </summary>
    public static class DllInvoke
    {
        /// <summary>
        /// The result is a raw native pointer. The caller must read it with Marshal; nothing here
        /// interprets it.
        /// </summary>
        [DllImport("FlawInspector.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr getBuildTime();

        /// <summary>
        /// Each bool is marshalled as UnmanagedType.I1, a single byte, instead of the default
        /// 4-byte Win32 BOOL. pfRepositionMatch is passed by reference, so the native side can
        /// write a value back into the caller's variable.
        /// </summary>
        [DllImport("FlawInspector.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int findSuspectedFlaws(IntPtr puchGrayCAD, IntPtr puchMask, int nWidthCAD, int nStrideCAD, int nHeightCAD, IntPtr puchGraySample, IntPtr puchSampleMask, int nWidthSample, int nStrideSample, int nHeightSample, int nSearchRange, int nMargin, Single fMinMatch, int[] pnPosInCAD, ref Single pfRepositionMatch, int nMergeRadius, int nSameTypeIgnoreRadius, int nMaskExpandTimes, [MarshalAs(UnmanagedType.I1)] bool bEnableSelectedMask, int[] pnBuff, int nLen, int[] SubOffset, [MarshalAs(UnmanagedType.I1)] bool bNoSearchAcc);

        /// <summary>
        /// pfParams and pfLineExtParam are Single[] arrays laid out like the output of
        /// InspectParams.GetParamsArray and GetLineParamsArray. Each is paired with an explicit
        /// length argument. pfSuspectedFlaw is likewise paired with nFlawNum.
        /// </summary>
        [DllImport("FlawInspector.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int inspect(IntPtr puchGrayCAD, IntPtr puchGrayMask, int nWidthCAD, int nStrideCAD, int nHeightCAD, IntPtr puchGraySample, int nWidthSample, int nStrideSample, int nHeightSample, int nPosInCADx, int nPosInCADy, Single[] pfParams, int nParamLen, Single[] pfSuspectedFlaw, int nFlawNum, int nIgnoreRadius, int nMaxLineWidth, int[] pnBuff, int nLen, int[] SubOffset, [MarshalAs(UnmanagedType.I1)] bool bDisableBrokenShortAtHole, Single[] pfLineExtParam, int nLineExtParamLen, int[] pnCADBlockPos2i, int[] pnDrillInfo, int nDrillNum, int nDrillDetect, int[] pnExtendParamInfo, int nVersion);

        /// <summary>
        /// EntryPoint binds the C# name PrebuildCudaEnvDll to the native export PrebuildCudaEnv.
        /// The skewDIB, ZeroOutboundGray and copyGray imports below use the same renaming.
        /// </summary>
        [DllImport("FlawInspector.dll", EntryPoint = "PrebuildCudaEnv", CallingConvention = CallingConvention.Cdecl)]
        public static extern Single PrebuildCudaEnvDll();

        /// <summary>
        /// Unlike getSubGrayNearest below, this import takes an extra bUseCuda flag, marshalled as
        /// one byte.
        /// </summary>
        [DllImport("FlawInspector.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void getSubGray(IntPtr puchGray, int nWidth, int nStride, int nHeight, IntPtr puchGraySub, int nWidthSub, int nStrideSub, int nHeightSub, Single fCenterX, Single fCenterY, Single fAngle, [MarshalAs(UnmanagedType.I1)] bool bUseCuda);

        [DllImport("FlawInspector.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void getSubGrayNearest(IntPtr puchGray, int nWidth, int nStride, int nHeight, IntPtr puchGraySub, int nWidthSub, int nStrideSub, int nHeightSub, Single fCenterX, Single fCenterY, Single fAngle);

        /// <summary>
        /// Each polygon set is passed as a flat vertex array plus a separate array of per-polygon
        /// vertex counts and a polygon count.
        /// </summary>
        [DllImport("FlawInspector.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void getMaskGray(int nWidth, int nHeight, int[] pnCheckROIsArray, int[] pnCheckROIsVertNum, int nCheckROINum, int[] pnMaskAreasArray, int[] pnMaskAreasVertNum, int nMaskAreaNum, IntPtr puchMask, int nMaskWidth, int nMaskStride, int nMaskHeight, Single fMaskRoiCenx, Single fMaskRoiCeny, Single fMaskROIAngle);

        /// <summary>
        /// bUseCuda is marshalled as one byte, as in the other imports that take a bool.
        /// </summary>
        [DllImport("FlawInspector.dll", EntryPoint = "skewDIB", CallingConvention = CallingConvention.Cdecl)]
        public static extern void skewDIBDll(IntPtr puchDIB, int nWidth, int nStride, int nHeight, int nSkewLift, [MarshalAs(UnmanagedType.I1)] bool bUseCuda);

        [DllImport("FlawInspector.dll", EntryPoint = "ZeroOutboundGray", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ZeroOutboundGrayDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, int OutBoxCenX, int OutBoxCenY, int nOutBoxWidth, int nOutBoxHeight, Single fOutBoxAngle, int nBlockX, int nBlockY, int nBlockWidth, int nBlockHeight);

        /// <summary>
        /// The destination buffer comes first, then the source, each with its own width, stride and
        /// height.
        /// </summary>
        [DllImport("FlawInspector.dll", EntryPoint = "copyGray", CallingConvention = CallingConvention.Cdecl)]
        public static extern void copyGrayDll(IntPtr puchGrayDst, int nWidthDst, int nStrideDst, int nHeightDst, IntPtr puchGraySrc, int nWidthSrc, int nStrideSrc, int nHeightSrc);
    }

}
