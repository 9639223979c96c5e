/*
 * Extension methods that compare a stored LayerItem template with a sample image held by a
 * ColorExtractContext. CoefMatch scores the layer thumbnail against the sample's gray image.
 * BoardMatches is the main entry: it calls BoardMatchWithRotation, which locates the sample's out
 * box and runs OutboxTuning at each candidate rotation, then checks the leading candidates' label
 * area with LabelMatch and, when enabled, with OCR. The context's per-color gray cache is shared
 * by all these steps, and each public method that takes a layer item first returns fault -99 if
 * that item is disposed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using SysaLix.Common;
using SysaLix.Imaging;
using SysaLix.Imaging.GDI;

namespace Utility
{
    static class LayerItemUtility
    {
        /// <summary>
        /// Static and process-wide: every OutboxTuning call, from any thread, passes the current
        /// value to the native tuning routine.
        /// </summary>
        public static bool UseCUDA { get; set; } = false;
        /// <summary>
        /// Returns a fault when the native coefficient is exactly 1; otherwise it wraps the
        /// coefficient together with the layer's full name.
        /// </summary>
        public static ActionResultValue<CoefMatchResult> CoefMatch(
            this LayerItem layerItem,
            ColorExtractContext colorExtractContext,
            int scale,
            float sizeDiffRatio)
        {
            if (layerItem.IsDisposed) return ActionResultValue<CoefMatchResult>.CreateFault(-99, "Disposed");
            //用于检测的缩略图srcThumb，srcROIThumb
            var srcThumb = layerItem.GetThumbnail(scale);
            //获取缩略图中的磁针板区域
            var ot = layerItem.OutBoxThumbnail;
            // The out box is stored at thumbnail resolution, but the match uses a thumbnail
            // reduced by scale, so each coordinate is divided with integer truncation; for example
            // (40, 80, 400, 200) at scale 4 gives (10, 20, 100, 50).
            int[] srcROI = new int[] {
                ot.X / scale,
                ot.Y / scale,
                ot.Width / scale,
                ot.Height / scale
            };


            var dtSampleGrayResult = colorExtractContext.GetSampleGray(layerItem.LayerColor);
            if (!dtSampleGrayResult.Success) return new ActionResultValue<CoefMatchResult>(dtSampleGrayResult);

            var dtSampleGray = dtSampleGrayResult.Data;

            // A ratio of 0 is replaced by 99999 before the native call, so callers that pass 0
            // hand the native routine a very large ratio instead.
            if (sizeDiffRatio == 0f) sizeDiffRatio = 99999f;
            var coef = DllInvoke.getMatchCoefDll(dtSampleGray.Scan0, dtSampleGray.Width,
                   dtSampleGray.Stride, dtSampleGray.Height,
                   srcThumb.Scan0, srcThumb.Width,
                   srcThumb.Stride, srcThumb.Height,
                   srcROI,
                   layerItem.OutBoxAngle, scale, 1, sizeDiffRatio);
            if (coef == 1f) return ActionResultValue<CoefMatchResult>.CreateFault(-1, "错误");
            return ActionResultValue<CoefMatchResult>.CreateSuccess(new CoefMatchResult(layerItem.FullName, coef));
        }

        /// <summary>
        /// Finds the sample's out box for the layer color, rejects it if its size differs too much
        /// from the template's, and then tunes it at one rotation or at all four quarter turns.
        /// Auto mode returns two entries, the first two rotations in the sorted order; a specified
        /// rotation returns a one-element array. BoardMatches reads Data[0] and Data[1], so it
        /// depends on Auto mode.
        /// </summary>
        public static ActionResultValue<BoardMatchResult[]> BoardMatchWithRotation(
             this LayerItem layerItem,
            ColorExtractContext colorExtractContext,
            int promotePrecise,
            PointF offsetXY,
             SpecifiedRotation rotation,
            float sizeDiffRatio,
            CancellationToken cancellationToken,
            bool useOld)
        {
            if (layerItem.IsDisposed) return ActionResultValue<BoardMatchResult[]>.CreateFault(-99, "Disposed");
            var outBoxResult = colorExtractContext.GetOutBox(layerItem.LayerColor);
            if (!outBoxResult.Success)
            {
                SysaLix.Log.LoggerHelper.Default.Error("BoardMatchWithRotation->GetOutBox->Error " + outBoxResult.Message);
                return new ActionResultValue<BoardMatchResult[]>(outBoxResult);
            }

            var outBox = outBoxResult.Data.ROI;

            var outBoxAngle = outBoxResult.Data.Angle;

            // Long sides and short sides are compared separately, so orientation does not matter:
            // a 400x200 template against a detected 190x420 box gives 20/400 = 0.05 and 10/200 =
            // 0.05, so the box fails only if sizeDiffRatio is below 0.05. A ratio of 0 or less
            // skips the check.
            if (sizeDiffRatio > 0)
            {
                var l1 = layerItem.OutBoxThumbnail;
                var longSide1 = System.Math.Max((float)l1.Width, l1.Height);
                var shortSide1 = System.Math.Min((float)l1.Width, l1.Height);
                var longSide2 = System.Math.Max((float)outBox.Width, outBox.Height);
                var shortSide2 = System.Math.Min((float)outBox.Width, outBox.Height);
                var t1 = System.Math.Abs(longSide1 - longSide2) / longSide1;
                var t2 = System.Math.Abs(shortSide1 - shortSide2) / shortSide1;
                var r1 = System.Math.Max(t1, t2);
                if (r1 > sizeDiffRatio) return ActionResultValue<BoardMatchResult[]>.CreateFault(-101, "SizeDiff");
            }

            int[] rotations =
             {
                0,
                90,
                180,
                270
            };
            if (rotation == SpecifiedRotation.Auto)
            {

                // Keys are BoardMatchRate values ordered by DefaultComparer<float>.Desc; the first
                // two values in that order are the rotation indices that get returned.
                var sorted = new System.Collections.Generic.SortedList<float, int>(DefaultComparer<float>.Desc);
                var result = new BoardMatchResult[4];
                for (var i = 0; i < rotations.Length; i++)
                {
                    if (cancellationToken.IsCancellationRequested)
                        return ActionResultValue<BoardMatchResult[]>.CreateFault(-101, "CancellationRequested");
                    // Each candidate adds a quarter turn to the detected angle. Cancellation is
                    // checked before each rotation, so a cancel throws away any tunings that have
                    // already finished.
                    float angle = outBoxAngle + rotations[i];
                    Rectangle tmpOutbox;
                    switch (i)
                    {
                        // For 90 and 270 degrees the box is turned about its own centre by
                        // swapping width and height: X=100, Y=50, W=200, H=100 (centre 200, 100)
                        // becomes X=150, Y=0, W=100, H=200, which keeps the same centre.
                        case 1 or 3:
                            tmpOutbox = new Rectangle(
                                (int)(outBox.X + outBox.Width / 2f - outBox.Height / 2f),
                                (int)(outBox.Y + outBox.Height / 2f - outBox.Width / 2f),
                                outBox.Height,
                                outBox.Width
                                );
                            break;
                        default: tmpOutbox = outBox; break;
                    }
                    var tuningResult = OutboxTuning(layerItem, tmpOutbox, angle, colorExtractContext, promotePrecise, useOld);
                    if (!tuningResult.Success)
                        return ActionResultValue<BoardMatchResult[]>.CreateFault(
                            tuningResult.Code,
                            tuningResult.Message,
                            tuningResult.Exception);
                    result[i] = tuningResult.Data;

                    // offsetXY is added to the tuned box position and rounded to whole pixels,
                    // leaving the size unchanged; this shift is applied only in Auto mode.
                    result[i].OutBox = new Rectangle
                    {
                        X = (int)Math.Round(result[i].OutBox.X + offsetXY.X),
                        Y = (int)Math.Round(result[i].OutBox.Y + offsetXY.Y),
                        Width = result[i].OutBox.Width,
                        Height = result[i].OutBox.Height
                    };

                    // Equal rates would collide as SortedList keys, so each duplicate is raised by
                    // 0.00001 until it is unique; rates 0.8, 0.6, 0.8 and 0.3 become keys 0.8,
                    // 0.6, 0.80001 and 0.3.
                    var key = result[i].BoardMatchRate;
                    while (sorted.ContainsKey(key))
                        key += 0.00001f;
                    sorted.Add(key, i);
                }
                return ActionResultValue<BoardMatchResult[]>.CreateSuccess(
                    new BoardMatchResult[] { result[sorted.Values[0]], result[sorted.Values[1]] });
            }
            else
            {
                {
                    if (cancellationToken.IsCancellationRequested)
                        return ActionResultValue<BoardMatchResult[]>.CreateFault(-101, "CancellationRequested");
                    // The rotation value minus one indexes rotations, so enum values 1 to 4 select
                    // 0, 90, 180 and 270 degrees. The same centre-preserving swap is used for 90
                    // and 270, and offsetXY is not applied here.
                    var rotationIndex = (int)rotation - 1;
                    var angle = outBoxAngle + rotations[rotationIndex];
                    Rectangle tmpOutbox;
                    switch (rotationIndex)
                    {
                        case 0 or 2:
                            tmpOutbox = outBox;
                            break;
                        case 1 or 3:
                            tmpOutbox = new Rectangle(
                                (int)(outBox.X + outBox.Width / 2f - outBox.Height / 2f),
                                (int)(outBox.Y + outBox.Height / 2f - outBox.Width / 2f),
                                outBox.Height,
                                outBox.Width
                                );
                            break;
                        default: throw new ArgumentOutOfRangeException(nameof(rotation), $"{rotation}");
                    }
                    var tuningResult = OutboxTuning(layerItem, tmpOutbox, angle, colorExtractContext, promotePrecise, useOld);
                    return tuningResult.Success ?
                           ActionResultValue<BoardMatchResult[]>.CreateSuccess(new BoardMatchResult[] { tuningResult.Data })
                           : ActionResultValue<BoardMatchResult[]>.CreateFault(tuningResult.Code, tuningResult.Message, tuningResult.Exception);

                }
            }

        }

        /// <summary>
        /// Refines a candidate out box against the layer's gray thumbnail, using one of two native
        /// routines chosen by useOld. The box is passed as a four-int array and the angle is passed
        /// by reference. The result is built from that array and that angle after the call, so
        /// whatever the routine writes into them becomes the tuned box and angle.
        /// </summary>
        public static ActionResultValue<BoardMatchResult> OutboxTuning(
            LayerItem layerItem,
            Rectangle outbox, float angle,
            ColorExtractContext colorExtractContext, int promotePrecise, bool useOld)
        {


            if (layerItem.IsDisposed) return ActionResultValue<BoardMatchResult>.CreateFault(-99, "Disposed");
            var colorExtractResult = colorExtractContext.GetSampleGray(layerItem.LayerColor);
            if (!colorExtractResult.Success) return new ActionResultValue<BoardMatchResult>(colorExtractResult);

            var dtSampleGray = colorExtractResult.Data;
            var t = layerItem.OutBoxThumbnail;


            var roi = new[]
            {
                outbox.X,
                outbox.Y,
                outbox.Width,
                outbox.Height
            };
            var matchDegree = new int[] { t.X, t.Y, t.Width, t.Height };
            //分层避免互相影响，将样本中的磁针板区域拟合出来
            var v = 0f;
            if (useOld)
            {
                v = DllInvoke.adjustOutBoxOfSampleOldDll(
                     dtSampleGray.Scan0, dtSampleGray.Width, dtSampleGray.Stride, dtSampleGray.Height,
                     roi, ref angle,
                     layerItem.ThumbGray8.Scan0, layerItem.ThumbGray8.Width, layerItem.ThumbGray8.Stride, layerItem.ThumbGray8.Height,
                     matchDegree,
                     layerItem.OutBoxAngle,
                     promotePrecise,
                     layerItem.MarginWidth, UseCUDA);
            }
            else
            {
                v = DllInvoke.adjustOutBoxOfSampleDll(
                     dtSampleGray.Scan0, dtSampleGray.Width, dtSampleGray.Stride, dtSampleGray.Height,
                     roi, ref angle,
                     layerItem.ThumbGray8.Scan0, layerItem.ThumbGray8.Width, layerItem.ThumbGray8.Stride, layerItem.ThumbGray8.Height,
                     matchDegree,
                     layerItem.OutBoxAngle,
                     promotePrecise,
                     layerItem.MarginWidth, UseCUDA);
            }
            // A raw score of exactly 1 is stored as 0 rather than kept as a perfect match.
            if (v == 1f) v = 0;
            var tOutbox = new Rectangle(roi[0], roi[1], roi[2], roi[3]);
            return new ActionResultValue<BoardMatchResult>(new BoardMatchResult(layerItem, v, tOutbox, angle));
        }

        /// <summary>
        /// Picks one board match for the layer. Tuning precision is PromotePrecise minus
        /// outboxTuningAcc, for example 3 - 1 = 2. When labelSearchRange is above 0, each examined
        /// candidate gets a label score, and a candidate whose OCR text contains every part of the
        /// layer name is returned at once with OcrMatched set. Otherwise the candidate with the
        /// highest label score, or the first candidate when labels are not checked, is returned
        /// with Rotation180Diff set to the score gap rt.
        /// </summary>
        public static ActionResultValue<BoardMatchResult> BoardMatches(
            this LayerItem layerItem,
            ColorExtractContext colorExtractContext,
            PointF offsetXY,
            CancellationToken cancellationToken,
            IOcrProvider ocrProvider,
            float sizeDiffRatio,
            bool useOcr,
            int outboxTuningAcc,
            float rotation180Diff,
            IBitmapData dtSampleAdjust,
            bool useOld,
            int labelSearchRange)

        {
            var adjPreciseSet = -outboxTuningAcc + layerItem.PromotePrecise;
            var wuOutBoxMatchResult = BoardMatchWithRotation(
                  layerItem,
                 colorExtractContext,
                  adjPreciseSet,
                 offsetXY,
                     SpecifiedRotation.Auto,
                     sizeDiffRatio,
                     cancellationToken,
                 useOld);
            if (!wuOutBoxMatchResult.Success) return ActionResultValue<BoardMatchResult>.CreateFault(wuOutBoxMatchResult.Code, wuOutBoxMatchResult.Message, wuOutBoxMatchResult.Exception);

            var outBoxMatchIndex = -1;
            var rt = Math.Abs(wuOutBoxMatchResult.Data[1].BoardMatchRate - wuOutBoxMatchResult.Data[0].BoardMatchRate);
            if (labelSearchRange > 0)
            {

                float maxOcrRate = 0;
                var rotationCount = 2;
                // Only the first candidate is label-checked when the two scores differ by more
                // than rotation180Diff or the layer has no label rectangle; for example, scores
                // 0.9 and 0.5 with rotation180Diff 0.2 give a gap of 0.4, so there is one pass.
                if (rt > rotation180Diff || layerItem.LabelRect.IsEmpty) rotationCount = 1;
                for (var k = 0; k < rotationCount; k++)
                {
                    if (cancellationToken.IsCancellationRequested)
                        return ActionResultValue<BoardMatchResult>.CreateFault(-101, "CancellationRequested");
                    var ocrResult = LabelMatch(
                        layerItem, 
                        dtSampleAdjust, 
                        ocrProvider, 
                        wuOutBoxMatchResult.Data[k], 
                        labelSearchRange, 
                        useOcr);


                    var r = ocrResult.Data;

                
                    // The label score is written into the candidate before any text check. The
                    // first pass always sets outBoxMatchIndex, so the second candidate replaces it
                    // only with a strictly higher label score.
                    wuOutBoxMatchResult.Data[k].LabelMatchRate = r.LabelMatchRate;
                    if (outBoxMatchIndex < 0 || r.LabelMatchRate > maxOcrRate)
                    {
                        maxOcrRate = r.LabelMatchRate;
                        outBoxMatchIndex = k;
                    }

                    // A failed label match or empty OCR text skips the name comparison but keeps
                    // the label score already recorded.
                    if (!ocrResult.Success || string.IsNullOrWhiteSpace(ocrResult.Data.LabelText)) { continue; }
                    var s = layerItem.FullName.ToUpper().Replace("_PANELA", "").Replace("_PANELB", "");
                    if (!string.IsNullOrWhiteSpace(r.LabelText))
                    {
                        var ocrText = r.LabelText.ToUpper()
                            .Replace('O', '0')
                            .Replace("o", "0")
                            .Replace("I", "1")
                            .Replace("l", "1")
                            .Replace("i", "1");

                        var orgTexts = s
                            .Replace('O', '0')
                            .Replace('o', '0')
                            .Replace("I", "1")
                            .Replace("i", "1")
                            .Split('/');
                        wuOutBoxMatchResult.Data[k].LabelText = ocrText;

                        if (Array.TrueForAll(orgTexts, d => ocrText.Contains(d)))
                        {
                            wuOutBoxMatchResult.Data[k].OcrMatched = true;
                            return new ActionResultValue<BoardMatchResult>(wuOutBoxMatchResult.Data[k]);
                        }
                    }




                }
            }
            // When no label was checked, index 0, the first candidate from the rotation search, is
            // used.
            if (outBoxMatchIndex < 0) outBoxMatchIndex = 0; // 计算不出来
            // Rotation180Diff is set only on this path; an OCR name match returns earlier without
            // it.
            wuOutBoxMatchResult.Data[outBoxMatchIndex].Rotation180Diff = rt;
            return new ActionResultValue<BoardMatchResult>(wuOutBoxMatchResult.Data[outBoxMatchIndex]);
        }


        /// <summary>
        /// Locates the layer's label image in the sample near the position implied by the tuned out
        /// box, then reads its text if OCR is enabled. The label rectangle must be at least 1 pixel
        /// on each side and at least 15 on its shorter side, or fault -3 or -4 is returned.
        /// </summary>
        public static ActionResultValue<BoardLabelOcrResult> LabelMatch(
            LayerItem layerItem,
            IBitmapData dtSample,
            IOcrProvider ocrProvider,
            BoardMatchResult boardMatchResult,
            int searchRange,
            bool useOcr)
        {
            if (layerItem.IsDisposed) return ActionResultValue<BoardLabelOcrResult>.CreateFault(-99, "Disposed");
            if (layerItem.LabelRect.Width < 1 || layerItem.LabelRect.Height < 1)
                return ActionResultValue<BoardLabelOcrResult>.CreateFault(-3, "无效的料号区");
            if (Math.Min(layerItem.LabelRect.Width, layerItem.LabelRect.Height) < 15)
                return ActionResultValue<BoardLabelOcrResult>.CreateFault(-4, "料号区尺寸过小");

            var labelImage = layerItem.LabelImage;


            var outBox = layerItem.GetLabelRectInSample(boardMatchResult.OutBox, boardMatchResult.OutBoxAngle);


            // The mapped label area is widened by searchRange on every side and clipped to the
            // sample: a 100x40 area with searchRange 10 becomes 120x60 before clipping. It must
            // still be at least the label image's size, or fault -5 is returned.
            var roi = outBox.ROI;
            roi.Inflate(searchRange, searchRange);
            roi.Intersect(dtSample.GetRectangle());

            if (roi.Width < labelImage.Width || roi.Height < labelImage.Height) return ActionResultValue<BoardLabelOcrResult>.CreateFault(-5, "ROI范围错误");

            using var subGray = GetSubGray(dtSample, roi, outBox.Angle);
            var minRate = 0;
            var fine_match_rate = 0f;
            var ocrMark = 0f;


            // minRate starts at 0, so the search runs once: a positive score breaks out, and any
            // other score drops minRate to -1 and ends the loop. The fine_match_rate from that
            // call is the label score returned.
            while (minRate >= 0)
            {
                var re = Tools.findMarkDetail(subGray,
                    labelImage.Scan0, labelImage.Width,
                    labelImage.Stride, labelImage.Height,
                    out var mark, minRate,!layerItem.LabelMask.IsEmpty, out fine_match_rate);
                var r = re;
                ocrMark = r;
                if (r > 0) break;
                minRate--;
            }
            // OCR runs only when it is enabled and the mark score is at least 0.1; otherwise the
            // fine rate is returned with empty text.
            if (!useOcr||ocrMark < 0.1f) //识别置信度过低，不进行运算直接返回
                return new ActionResultValue<BoardLabelOcrResult>(new BoardLabelOcrResult { LabelMatchRate = fine_match_rate, LabelText = string.Empty });
            using var ocrAble = subGray.CreateAdapter();
            var ocrResult = ocrProvider.Detect(ocrAble);
            return new ActionResultValue<BoardLabelOcrResult>(new BoardLabelOcrResult { LabelMatchRate = fine_match_rate, LabelText = ocrResult.Data?.Text ?? string.Empty });

        }


        /// <summary>
        /// BGR_8U input goes to the DIB extractor, which is given no stride; any other format is
        /// read as gray using its stride.
        /// </summary>
        public static Bitmap GetSubGray(IBitmapData grayOrDib, Rectangle rect, float angle)
        {
            return grayOrDib.PixelFormat == PixelFormatInfo.BGR_8U ?
                    Tools.getSubGrayFromDIB(grayOrDib.Scan0, grayOrDib.Width, grayOrDib.Height, rect, angle)
                   : Tools.getSubGray(grayOrDib.Scan0, grayOrDib.Width, grayOrDib.Stride, grayOrDib.Height, rect, angle);
        }

    }
}
