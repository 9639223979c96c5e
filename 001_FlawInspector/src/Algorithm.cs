/*
 * Wraps DllInvoke calls for image-based flaw inspection, packing managed arguments into flat
 * arrays and unpacking flat int result arrays into SuspectedFlaw and Flaw structs. GetBlockFromCad
 * cuts a rotated CAD block, a CAD mask and a sample mask for one sample region, sized to fit the
 * CAD, CAD-mask and sample-mask inputs of FindSuspectedFlaws. FindSuspectedFlaws returns candidate
 * flaws, a match position and an offset buffer. Inspect takes those three back and returns the
 * final flaws. The coordinate helpers map points through a block centre and angle or between two
 * outboxes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Drawing;
using SysaLix.Imaging;
using System.Runtime.ExceptionServices;
using SysaLix.Common;
using Utility;
using Point = System.Drawing.Point;

namespace FlawInspector
{
    public static class Algorithm
    {

        /// <summary>
        /// Reads the build-time string from DllInvoke as ANSI text; any exception from the call
        /// yields the fixed text "GetBuildTimeError" instead of propagating.
        /// </summary>
        public static string GetBuildTime()
        {
            try
            {
                IntPtr buildTime = DllInvoke.getBuildTime();
                return Marshal.PtrToStringAnsi(buildTime);
            }
            catch
            {
                return "GetBuildTimeError";
            }
        }

        /// <summary>
        /// 搜索最佳匹配位置
        /// </summary>
        /// <param name="enableSelectedMask">使用遮罩</param>
        [HandleProcessCorruptedStateExceptions]
        public static ActionResultValue FindSuspectedFlaws(IBitmapData grayCad, IBitmapData grayCadMask, IBitmapData graySample, IBitmapData graySampleMask, int searchRange, int margin, float minMatch, int mergeRadius, int sameTypeIgnoreRadius, int maskExpandTimes, bool enableSelectedMask, int maxFlawNum, bool noSearchAcc, out Point posInCad, out float maxMatch, out SuspectedFlaw[] suspectedFlaws, out int[] buffSubOffset)
        {
            // Outputs are set first so every early return leaves them defined; buffSubOffset is a
            // fixed 100-element buffer handed to the call, later accepted by Inspect as subOffset.
            posInCad = new Point();
            suspectedFlaws = null;
            maxMatch = 0;
            buffSubOffset = new int[100];
            // A zero-area CAD mask skips this check; otherwise it must match the CAD exactly,
            // because both are passed to the call with the CAD's width, stride and height.
            if (grayCadMask.Width * grayCadMask.Height > 0)
            {
                if (!(grayCad.Width == grayCadMask.Width && grayCad.Stride == grayCadMask.Stride && grayCad.Height == grayCadMask.Height))
                    return new ActionResultValue(false, -1, "GrayCAD and GrayCADMask must be same size (include stride).");
            }
            // The sample must be strictly smaller in both dimensions, so a sample of equal width
            // or height is rejected.
            if (!(grayCad.Width > graySample.Width && grayCad.Height > graySample.Height))
                return new ActionResultValue(false, -1, "GrayCAD size must larger than GraySample size.");
            maxMatch = 0;
            // At least one slot is reserved, so the result buffer is never empty.
            if (maxFlawNum < 1)
                maxFlawNum = 1;
            // Each candidate takes six ints: relative CAD X and Y, flaw X and Y, reliability
            // scaled by 100, and BelongTo; e.g. maxFlawNum 10 gives 60 ints, and the length is
            // passed as the capacity.
            int[] suspectFlawPos = new int[maxFlawNum * 6];
            int[] posTuple = new int[2];
            // A null sample mask is sent as a zero pointer; the return value is the candidate
            // count, and posTuple receives the X and Y read back as posInCad.
            int suspectFlawNum = DllInvoke.findSuspectedFlaws(grayCad.Scan0, grayCadMask.Scan0, grayCad.Width, grayCad.Stride, grayCad.Height, graySample.Scan0, graySampleMask != null ? graySampleMask.Scan0 : IntPtr.Zero, graySample.Width, graySample.Stride, graySample.Height, searchRange, margin, minMatch, posTuple, ref maxMatch, mergeRadius, sameTypeIgnoreRadius, maskExpandTimes, enableSelectedMask, suspectFlawPos, suspectFlawPos.Length, buffSubOffset, noSearchAcc);
            posInCad = new Point(posTuple[0], posTuple[1]);
            // The array is sized from the returned count, so a count of zero gives an empty,
            // non-null array.
            suspectedFlaws = new SuspectedFlaw[suspectFlawNum];
            if (suspectFlawNum < 1)
                return ActionResultValue.OK;
            else
            {
                for (int i = 0; i < suspectFlawNum; i++)
                {
                    suspectedFlaws[i].RelativeCADX = suspectFlawPos[i * 6];
                    suspectedFlaws[i].RelativeCADY = suspectFlawPos[i * 6 + 1];
                    suspectedFlaws[i].FlawX = suspectFlawPos[i * 6 + 2];
                    suspectedFlaws[i].FlawY = suspectFlawPos[i * 6 + 3];
                    // Reliability arrives as an integer scaled by 100, e.g. 87 becomes 0.87f.
                    suspectedFlaws[i].Reliability = suspectFlawPos[i * 6 + 4] / 100.0f;
                    suspectedFlaws[i].BelongTo = suspectFlawPos[i * 6 + 5];
                }
                return ActionResultValue.OK;
            }
        }

        /// <summary>
        /// 检查最后判定
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public static void Inspect(IBitmapData grayCad, IBitmapData grayCadMask, IBitmapData sampleGray, SuspectedFlaw[] suspected, InspectParams @params, Point posInCad, int ignoreRadius, int maxLineWidth, out Flaw[] flaws, int[] subOffset, bool disableBrokenShortAtHole, bool enableDrillDetect, int[] drillInfo, int drillCount, int[] blockParams, bool useDistortionCorrection)
        {
            // Only 8-bit gray samples are accepted; any other format throws before anything is
            // packed or called.
            if (sampleGray.PixelFormat != PixelFormatInfo.Gray_8U)
                throw new ArgumentException("Inspect Sample图像必须Gray8U");
            // Each candidate is repacked as five floats; BelongTo is sent with 0.01 added, e.g. 3
            // becomes 3.01f.
            float[] suspectHitTypeArr = new float[suspected.Length * 5];
            for (int i = 0; i < suspected.Length; i++)
            {
                suspectHitTypeArr[i * 5] = suspected[i].RelativeCADX;
                suspectHitTypeArr[i * 5 + 1] = suspected[i].RelativeCADY;
                suspectHitTypeArr[i * 5 + 2] = suspected[i].FlawX;
                suspectHitTypeArr[i * 5 + 3] = suspected[i].FlawY;
                suspectHitTypeArr[i * 5 + 4] = suspected[i].BelongTo + 0.01f;
            }
            var lines = @params.GetLineParamsArray(out int lineCount);
            var paramsArr = @params.GetParamsArray();
            // The flag is encoded inversely to its name's polarity: true sends 0, false sends 2.
            int applyDistortion = useDistortionCorrection ? 0 : 2;
            // Seven ints per flaw, with room for the candidate count plus 100; e.g. 20 candidates
            // give 120 × 7 = 840 ints, and the length is passed as the capacity.
            int[] resFlawsArr = new int[(suspected.Length + 100) * 7];
            // posInCad is passed both as separate X and Y and again as a two-element array; the
            // return value is the number of flaw records written.
            int flawCount = DllInvoke.inspect(grayCad.Scan0, grayCadMask.Scan0, grayCad.Width, grayCad.Stride, grayCad.Height, sampleGray.Scan0, sampleGray.Width, sampleGray.Stride, sampleGray.Height, posInCad.X, posInCad.Y, paramsArr, paramsArr.Length, suspectHitTypeArr, suspected.Length, ignoreRadius, maxLineWidth, resFlawsArr, resFlawsArr.Length, subOffset, disableBrokenShortAtHole, lines, lineCount, new int[] { posInCad.X, posInCad.Y }, drillInfo, drillCount, enableDrillDetect ? 1 : 0, blockParams, applyDistortion);
            flaws = new Flaw[flawCount];
            for (int i = 0; i < flawCount; i++)
            {
                // Each record is type, value scaled by 100, block CAD X and Y, flaw X and Y, and
                // BelongTo.
                flaws[i].Type = (DaldeZo.Common.Dto.FlawType)resFlawsArr[i * 7];
                flaws[i].FlawValue = resFlawsArr[i * 7 + 1] / 100.0f;
                flaws[i].BlockCadX = resFlawsArr[i * 7 + 2];
                flaws[i].BlockCadY = resFlawsArr[i * 7 + 3];
                flaws[i].FlawX = resFlawsArr[i * 7 + 4];
                flaws[i].FlawY = resFlawsArr[i * 7 + 5];
                flaws[i].BelongTo = resFlawsArr[i * 7 + 6];
            }
        }


        /// <summary>
        /// Extension method passing the bitmap's pixel pointer and geometry with skewLift and the
        /// CUDA flag to the DllInvoke skew routine.
        /// </summary>
        public static void SkewDib(this IBitmapData dib, int skewLift, bool useCuda = false)
        {
            DllInvoke.skewDIBDll(dib.Scan0, dib.Width, dib.Stride, dib.Height, skewLift, useCuda);
        }

        /// <summary>
        /// 从AOI底图获取一个检查区域
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public static void GetBlockFromCad(OutBox sampleOutBox, Rectangle sampleBlockRoi, 
            IBitmapData grayCad, OutBox cadOutBox,
            Poly[] checkRoIs, Poly[] maskAreas, int maxOffset, ref BitmapData blockCad, ref BitmapData blockMaskCad, ref BitmapData blockSampleMask, ref PointF cadBlockCenter, ref float cadBlockAngle)
        {
            // Both outputs are reset here; cadBlockAngle is then updated by ref through the two
            // ROI transforms below.
            cadBlockCenter = new PointF();
            cadBlockAngle = 0;

            // The search region is the sample ROI grown by maxOffset on every side; e.g. a 100×80
            // ROI at (50,40) with maxOffset 10 becomes 120×100 at (40,30).
            Rectangle cadSearchRang = sampleBlockRoi;
            cadSearchRang.X -= maxOffset;
            cadSearchRang.Y -= maxOffset;
            cadSearchRang.Width += maxOffset * 2;
            cadSearchRang.Height += maxOffset * 2;
            // Caller-owned buffers are reused when their size already matches and are otherwise
            // disposed and reallocated, so these ref parameters may come back as new objects.
            if (!(blockCad != null && blockCad.Width == cadSearchRang.Width && blockCad.Height == cadSearchRang.Height))
            {
                blockCad?.Dispose();
                blockCad = new BitmapData(cadSearchRang.Width, cadSearchRang.Height, PixelFormatInfo.Gray_8U, true);
            }
            if (!(blockMaskCad != null && blockMaskCad.Width == cadSearchRang.Width && blockMaskCad.Height == cadSearchRang.Height))
            {
                blockMaskCad?.Dispose();
                blockMaskCad = new BitmapData(cadSearchRang.Width, cadSearchRang.Height, PixelFormatInfo.Gray_8U, true);
            }
            if (!(blockSampleMask != null && blockSampleMask.Width == sampleBlockRoi.Width && blockSampleMask.Height == sampleBlockRoi.Height))
            {
                blockSampleMask?.Dispose();
                blockSampleMask = new BitmapData(sampleBlockRoi.Width, sampleBlockRoi.Height, PixelFormatInfo.Gray_8U, true);
            }
            // Both masks are filled with 255 before being handed to getMaskGray.
            blockMaskCad.Clear<byte>(255);
            blockSampleMask.Clear<byte>(255);

            // The grown ROI is taken from global into sample-outbox coordinates, then from
            // CAD-outbox back to global, yielding the CAD region and its angle.
            Tools.transformROI_Global2OutBox(sampleOutBox.ROI, sampleOutBox.Angle, ref cadSearchRang, ref cadBlockAngle);
            Tools.transformROI_OutBox2Global(cadOutBox.ROI, cadOutBox.Angle, ref cadSearchRang, ref cadBlockAngle);
            // The centre uses (size - 1) / 2, e.g. X 40 with width 120 gives 99.5; the sample-mask
            // call below uses size / 2 instead.
            float cadBlockX = cadSearchRang.X + (cadSearchRang.Width - 1) / 2.0f;
            float cadBlockY = cadSearchRang.Y + (cadSearchRang.Height - 1) / 2.0f;
            cadBlockCenter.X = cadBlockX;
            cadBlockCenter.Y = cadBlockY;
            DllInvoke.getSubGrayNearest(grayCad.Scan0, grayCad.Width, grayCad.Stride, grayCad.Height, blockCad.Scan0, blockCad.Width, blockCad.Stride, blockCad.Height, cadBlockX, cadBlockY, cadBlockAngle);

            // Check polygons are flattened into one X,Y int array plus a per-polygon vertex count;
            // e.g. polygons of 4 and 3 vertices give 14 ints and counts {4, 3}, with
            // currentCheckIndex as the running vertex offset.
            int totalPointNum = 0;
            for (int i = 0; i < checkRoIs.Length; i++)
            {
                totalPointNum += checkRoIs[i].Verts.Length;
            }
            int[] vertArr = new int[totalPointNum * 2];
            int[] vertNumArr = new int[checkRoIs.Length];
            int currentCheckIndex = 0;
            for (int i = 0; i < checkRoIs.Length; i++)
            {
                vertNumArr[i] = checkRoIs[i].Verts.Length;
                for (int j = 0; j < vertNumArr[i]; j++)
                {
                    vertArr[(currentCheckIndex + j) * 2] = checkRoIs[i].Verts[j].X;
                    vertArr[(currentCheckIndex + j) * 2 + 1] = checkRoIs[i].Verts[j].Y;
                }
                currentCheckIndex += vertNumArr[i];
            }
            // Mask polygons are flattened the same way, reusing totalPointNum and
            // currentCheckIndex.
            totalPointNum = 0;
            for (int i = 0; i < maskAreas.Length; i++)
            {
                totalPointNum += maskAreas[i].Verts.Length;
            }
            int[] maskVertArr = new int[totalPointNum * 2];
            int[] maskVertNumArr = new int[maskAreas.Length];
            currentCheckIndex = 0;
            for (int i = 0; i < maskAreas.Length; i++)
            {
                maskVertNumArr[i] = maskAreas[i].Verts.Length;
                for (int j = 0; j < maskVertNumArr[i]; j++)
                {
                    maskVertArr[(currentCheckIndex + j) * 2] = maskAreas[i].Verts[j].X;
                    maskVertArr[(currentCheckIndex + j) * 2 + 1] = maskAreas[i].Verts[j].Y;
                }
                currentCheckIndex += maskVertNumArr[i];
            }
            DllInvoke.getMaskGray(grayCad.Width, grayCad.Height, vertArr, vertNumArr, vertNumArr.Length, maskVertArr, maskVertNumArr, maskVertNumArr.Length, blockMaskCad.Scan0, blockMaskCad.Width, blockMaskCad.Stride, blockMaskCad.Height, cadBlockX, cadBlockY, cadBlockAngle);

            #region 采样板Mask
            if (!(blockSampleMask != null && blockSampleMask.Width == sampleBlockRoi.Width && blockSampleMask.Height == sampleBlockRoi.Height))
            {
                blockSampleMask?.Dispose();
                blockSampleMask = new BitmapData(sampleBlockRoi.Width, sampleBlockRoi.Height, PixelFormatInfo.Gray_8U, true);
            }
            var checkArr = new List<PointF[]>();
            foreach (var ch in checkRoIs)
            {
                // Each check polygon's CAD vertices are widened to PointF and moved into
                // board-outbox coordinates.
                var chArr = ch.Verts.Select<Point, PointF>(d => d).ToArray();
                for (int i = 0; i < chArr.Length; i++)
                    CadPoint2BoardOutbox(sampleOutBox, cadOutBox, ref chArr[i]);
                checkArr.Add(chArr);
            }
            // Converted vertices are truncated to int, no mask polygons are passed, and the centre
            // is the sample ROI centre with angle 0.
            DllInvoke.getMaskGray(sampleBlockRoi.Width, sampleBlockRoi.Height, checkArr.SelectMany(d => d.SelectMany(dd => new int[] { (int)dd.X, (int)dd.Y })).ToArray(), checkArr.Select(d => d.Length).ToArray(), checkArr.Count, new int[] { }, new int[] { }, 0, blockSampleMask.Scan0, blockSampleMask.Width, blockSampleMask.Stride, blockSampleMask.Height, sampleBlockRoi.X + sampleBlockRoi.Width / 2.0f, sampleBlockRoi.Y + sampleBlockRoi.Height / 2.0f, 0);
            #endregion
        }

        /// <summary>
        /// 转换块坐标为全局坐标，原始变量会被覆盖
        /// </summary>
        public static void CadBlock2Global(PointF cadBlockCenter, float cadBlockAngle, Size blockSize, ref PointF coord)
        {
            // The point is made relative to the block centre (size / 2), rotated by the angle in
            // degrees, then shifted onto cadBlockCenter; e.g. angle 90 with a 100×100 block maps
            // (60,50) to relative (10,0), rotated (0,10), so the result is the centre plus (0,10).
            var coordRel = new float[] { coord.X - blockSize.Width / 2.0f, coord.Y - blockSize.Height / 2.0f };
            double cadAngle = cadBlockAngle / 180f * Math.PI;
            double cadSin = Math.Sin(cadAngle);
            double cadCos = Math.Cos(cadAngle);
            coord.X = (float)(cadCos * coordRel[0] - cadSin * coordRel[1] + cadBlockCenter.X);
            coord.Y = (float)(cadSin * coordRel[0] + cadCos * coordRel[1] + cadBlockCenter.Y);
        }

        /// <summary>
        /// 转换CAD坐标到板坐标 (org是左上角点)，原始变量会被覆盖
        /// </summary>
        public static void CadPoint2BoardOutbox(OutBox sampleOutBox, OutBox cadOutbox, ref PointF coord)
        {
            // The offset from the CAD outbox ROI centre is rotated by the sample outbox angle
            // alone and added to the sample ROI centre; the CAD outbox angle is not used.
            float cadBlockX = cadOutbox.ROI.X + cadOutbox.ROI.Width / 2.0f;
            float cadBlockY = cadOutbox.ROI.Y + cadOutbox.ROI.Height / 2.0f;
            var coordRel = new float[] { coord.X - cadBlockX, coord.Y - cadBlockY };
            //旋转已经将板子对中
            double cadAngle = sampleOutBox.Angle / 180.0 * Math.PI;
            double cadSin = Math.Sin(cadAngle);
            double cadCos = Math.Cos(cadAngle);
            coord.X = (float)(cadCos * coordRel[0] - cadSin * coordRel[1] + sampleOutBox.ROI.X + sampleOutBox.ROI.Width / 2.0f);
            coord.Y = (float)(cadSin * coordRel[0] + cadCos * coordRel[1] + sampleOutBox.ROI.Y + sampleOutBox.ROI.Height / 2.0f);
        }

        /// <summary>
        /// 检查是否能使用Cuda
        /// </summary>
        public static bool PrebuildCudaEnv()
        {
            // True only when the returned value exceeds 0.001, so zero or a negative value means
            // CUDA cannot be used.
            return DllInvoke.PrebuildCudaEnvDll() > 0.001;
        }
    }
}
