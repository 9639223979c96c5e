/*
 * Holds reference layer images and classifies a sample image against them. LayerItem takes a gray
 * thumbnail and builds two derived sets from it: a lookup-mapped copy with its label region
 * processed and pasted back in, and downscaled coefficient thumbnails keyed by scale level.
 * MaterialLib owns LayerItems by full name and calls Init on each when it is added. ClassifySample
 * narrows the candidates by coefficient matching over the scale levels, board-matches the best
 * few, re-ranks near ties by label match rate and measures board brightness for the winner.
 * SpecifySample skips the coefficient stage and board-matches one named layer with a given
 * rotation.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SysaLix.Common;
using SysaLix.Imaging;
using SysaLix.Imaging.OpenCvSharp;
using OpenCvSharp;

namespace Utility
{
    /// <summary>
    /// One reference layer. The constructor only stores its inputs, so Init must run before the
    /// thumbnails, ThumbGray8 or LabelImage are used. Dispose releases the source image it was
    /// given as well as everything derived from it.
    /// </summary>
    [DebuggerDisplay("{FullName} | {LayerColor}")]
    public sealed class LayerItem : IDisposable
    {
        /// <summary>
        /// Coefficient thumbnails keyed by scale level. Init fills this list and GetThumbnail reads
        /// it.
        /// </summary>
        [NotNull]
        private readonly SortedList<int, Thumbnail> _thumbnails = new SortedList<int, Thumbnail>();
        /// <summary>
        /// Stays 100 until Init replaces it with GetPadding's 30.
        /// </summary>
        public int MarginWidth { get; private set; } = 100;
        [NotNull]
        public int[] ScaleLevels { get; private set; }
        [NotNull]
        public string FullName { get; }
        [NotNull]
        public string OriginalName { get; }
        [NotNull]
        public string Name { get; }
        [NotNull]
        public string Layer { get; }
        public bool IsDisposed { get; private set; }
        /// <summary>
        /// Passed as the precision argument when SpecifySample board-matches this layer.
        /// </summary>
        public int PromotePrecise { get; set; }

        [NotNull]
        public IBitmapData ThumbGray8Src { get; private set; }
        [CanBeNull]
        public IBitmapData ThumbGray8 { get; private set; }
        public Rectangle OutBoxThumbnail { get; set; }
        public float OutBoxAngle { get; set; }
        public CopperLayerColor LayerColor { get; set; }
        public Rectangle LabelRect { get; private set; }
        public BitmapData LabelImage { get; private set; }
        public Rectangle LabelMask { get; set; }
        /// <summary>
        /// Both values stay -1 until a caller assigns them.
        /// </summary>
        public int BoardDarkness { get; set; } = -1;
        public int BoardBrightness { get; set; } = -1;
        /// <summary>
        /// Chooses which lookup table Init applies to build ThumbGray8.
        /// </summary>
        public bool UseBoardSide { get; }

        [CanBeNull]
        private static Gray_8U[] LutTableNoBoardSide { get; }

        [CanBeNull]
        private static Gray_8U[] LutTableUseBoardSide { get; }

        [CanBeNull]
        private static Gray_8U[] LutTableCoef { get; }

        /// <summary>
        /// Builds three 256-entry gray lookup tables, one entry per input byte value. In the two
        /// ThumbGray8 tables, 0 becomes 1, 160–200 and 255 become 255, and every other value
        /// becomes the default (zeroed) Gray_8U. The two tables differ only at 152, which becomes 0
        /// without board side and 255 with it.
        /// </summary>
        static LayerItem()
        {
            LutTableNoBoardSide = new Gray_8U[256];
            for (var i = 0; i < LutTableNoBoardSide.Length; i++)
            {
                LutTableNoBoardSide[i] = i switch
                {
                    0 => new Gray_8U((byte) 1),
                    152 => new Gray_8U((byte) 0),
                    >= 160 and <= 200 or 255 => new Gray_8U((byte) 255),
                    _ => default
                };
            }

            LutTableUseBoardSide = new Gray_8U[256];
            for (var i = 0; i < LutTableNoBoardSide.Length; i++)
            {
                LutTableUseBoardSide[i] = i switch
                {
                    0 => new Gray_8U((byte) 1),
                    152 => new Gray_8U((byte) 255),
                    >= 160 and <= 200 or 255 => new Gray_8U((byte) 255),
                    _ => default
                };
            }

            // The coefficient table marks 152, 160–200 and 255 as 255 and zeroes every other
            // value. For example, 170 maps to 255 and 100 maps to 0.
            LutTableCoef = new Gray_8U[256];
            for (var i = 0; i < LutTableCoef.Length; i++)
            {
                LutTableCoef[i] = i is >= 160 and <= 200 or 152 or 255 ? new Gray_8U((byte) 255) : default;
            }
        }

        public LayerItem([NotNull] string name, [NotNull] string layer, [CanBeNull] string originalName,
            [NotNull] IBitmapData thumbGray8,
            Rectangle labelRect, bool useBoardSide)
        {
            Name = name;
            Layer = layer;
            // Joined with a slash, so name "A" and layer "Top" give "A/Top", the key MaterialLib
            // stores the item under.
            FullName = name + "/" + layer;
            ThumbGray8Src = thumbGray8;
            LabelRect = labelRect;
            UseBoardSide = useBoardSide;
            // Falls back to FullName when no usable original name is given, including a blank one.
            OriginalName = string.IsNullOrWhiteSpace(originalName) ? FullName : originalName;
        }

        /// <summary>
        /// Init must run only once per item, because adding an existing scale level to _thumbnails
        /// throws. Duplicate entries in scaleLevels throw for the same reason.
        /// </summary>
        internal void Init([NotNull] params int[] scaleLevels)
        {
            // A null or empty list falls back to a single level of 20.
            if (scaleLevels == null || scaleLevels.Length < 1) // ReSharper disable once RedundantAssignment
                scaleLevels = new[] {20};
            ScaleLevels = scaleLevels;
            ThumbGray8 = ThumbGray8Src.CvLut(UseBoardSide ? LutTableUseBoardSide : LutTableNoBoardSide);
            var labelRect = LabelRect;
            // The label step runs only for a rectangle with positive width and height. LabelMask
            // must be set before Init for the masking below to take effect.
            if (labelRect is {Width: > 0, Height: > 0})
            {
                LabelImage = new BitmapData(labelRect.Width, labelRect.Height, PixelFormatInfo.Gray_8U, true);
                // Copies the label area out of the unmapped source, not out of the lookup-mapped
                // copy.
                Tools.getSubGray(ThumbGray8Src.Scan0, ThumbGray8Src.Width, ThumbGray8Src.Stride, ThumbGray8Src.Height,
                    LabelImage.Scan0, LabelImage.Width, LabelImage.Stride, LabelImage.Height,
                    LabelRect.X, LabelRect.Y);
                if (LabelMask != Rectangle.Empty)
                {
                    // Shifts the mask into label-local coordinates. For example, label (100,50)
                    // and mask (120,60,10,5) give (20,10,10,5).
                    var subRect = LabelMask;
                    subRect.X -= LabelRect.X;
                    subRect.Y -= LabelRect.Y;
                    Tools.clearSubGray(LabelImage.Scan0, LabelImage.Width, LabelImage.Stride, LabelImage.Height, subRect);
                }

                DllInvoke.monolizeDll(LabelImage.Scan0, LabelImage.Width, LabelImage.Stride,
                    LabelImage.Height);
                // Writes the processed label back over the same area of ThumbGray8, replacing the
                // lookup output there.
                LabelImage.CopyPixelsTo(ThumbGray8, labelRect.X, labelRect.Y);
            }

            // The coefficient-mapped image is only an intermediate. Each thumbnail gets its own
            // resized or cloned image, so this one is disposed when Init returns.
            using var thumbGray8 = ThumbGray8Src.CvLut(LutTableCoef);
            foreach (var scaleLevel in scaleLevels)
            {
                if (scaleLevel > 1)
                {
                    // Level n shrinks both axes by 1/n with area interpolation. For example, level
                    // 20 turns 2000×1000 into about 100×50.
                    _thumbnails.Add(scaleLevel, new Thumbnail(thumbGray8.CvResize(1F / scaleLevel, 1F / scaleLevel,
                        InterpolationFlags.Area), scaleLevel));
                }
                else _thumbnails.Add(scaleLevel, new Thumbnail(thumbGray8.CloneData(true), scaleLevel));
            }

            MarginWidth = GetPadding();
        }

        /// <summary>
        /// Carries LabelRect through two frames. First it moves from thumbnail global coordinates
        /// into this layer's outbox frame, using OutBoxThumbnail and OutBoxAngle. Then it moves out
        /// into the sample's global frame through the sample outbox and its angle. Both transforms
        /// update the angle by reference, so the returned Angle is the combined rotation.
        /// </summary>
        internal OutBox GetLabelRectInSample(Rectangle sampleOutBox, float sampleOutBoxAngle)
        {
            var roi = LabelRect;
            var angle = 0f;
            Tools.transformROI_Global2OutBox(OutBoxThumbnail, OutBoxAngle, ref roi, ref angle);
            Tools.transformROI_OutBox2Global(sampleOutBox, sampleOutBoxAngle, ref roi, ref angle);
            return new OutBox {ROI = roi, Angle = angle};
        }

        private int GetPadding() => 30;

        [NotNull]
        public IBitmapData GetThumbnail(int scale)
        {
            // Throws KeyNotFoundException for a scale that was not in the levels given to Init.
            return _thumbnails[scale].Image;
        }

        public void Dispose()
        {
            // Thumbnails are disposed before the list is cleared, so no image is left orphaned.
            foreach (var thumbnail in _thumbnails.Values) thumbnail.Dispose();
            _thumbnails.Clear();
            ThumbGray8Src?.Dispose();
            LabelImage?.Dispose();
            ThumbGray8?.Dispose();
            IsDisposed = true;
        }
    }

    public struct CoefMatchResult
    {
        [NotNull]
        public string FullName { get; }

        public float CoefMatchRate { get; }

        public CoefMatchResult([NotNull] string fullName, float coefMatchRate)
        {
            FullName = fullName;
            CoefMatchRate = coefMatchRate;
        }

        /// <summary>
        /// Formats with three decimals, for example "0.912 | A/Top".
        /// </summary>
        public override string ToString() => $"{CoefMatchRate:F3} | {FullName}";

    }

    /// <summary>
    /// Owns the LayerItems, each wrapped in an AutoDisposableObj and keyed by FullName. An item is
    /// disposed when it is replaced or removed.
    /// </summary>
    public sealed class MaterialLib : IDisposable
    {
        [NotNull]
        private readonly int[] _scaleLevels;

        [NotNull]
        private readonly ConcurrentDictionary<string, AutoDisposableObj<LayerItem>> _layerItems =
            new ConcurrentDictionary<string, AutoDisposableObj<LayerItem>>();

        /// <summary>
        /// 二值化阈值
        /// </summary>
        public int BlankThresh { get; set; } = 50;

        /// <summary>
        /// 外框阈值
        /// </summary>
        public int OutBoxThresh { get; set; } = 50;

        /// <summary>
        /// 系数最小匹配率<br/>
        /// 要求能返回多个匹配，以确定线路层/盖层/阻焊等
        /// </summary>
        public float MinCoefMatchRate { get; set; } = 0.8F;

        /// <summary>
        /// MinCoefMatchRate 的系数
        /// </summary>
        public float CoefKickRate { get; set; } = 0.88F;

        /// <summary>
        /// 系数匹配并行度，默认 8
        /// </summary>
        public int CoefParallelism { get; set; } = 8;

        /// <summary>
        /// 待板面匹配的项数，默认 6 项
        /// </summary>
        public int NumberOfItems2Adjust { get; set; } = 6;

        /// <summary>
        /// 板面匹配多于一个时，如果 板匹配率 最大值与次大值之差在此值以内则以（Label匹配率 * Label排序权重）排序
        /// </summary>
        public float LabelSortDiff { get; set; } = 0.001F;

        /// <summary>
        /// 多相同之相同层，多一个二陛外层，比较其标签匹配率（1 与 180 度时匹配率相差小于此值可能出现的误判率）
        /// </summary>
        public float Rotation180Diff { get; set; } = 0.0025F;

        /// <summary>
        /// 标签搜索范围（在其矩形周边多少 Pixels 以内）
        /// </summary>
        public int LabelSearchRange { get; set; } = 80;

        /// <summary>
        /// 剪去水平内部间小于 5 像素的非黑块
        /// </summary>
        public bool RemoveVerLine { get; set; } = true;

        /// <summary>
        /// 缩放样本至 X 比
        /// </summary>
        public float ScaleRatioX { get; set; } = 1F;

        /// <summary>
        /// 缩放样本至 Y 比
        /// </summary>
        public float ScaleRatioY { get; set; } = 1F;

        /// <summary>
        /// 板面匹配时两尺寸差异项（允许比例偏差，如果在 15% 以内）
        /// </summary>
        public float SizeDiffRatio { get; set; } = 0.15F;

        /// <summary>
        /// 系数匹配时两尺寸差异项（允许比例偏差，如果在 15% 以内）
        /// </summary>
        public float CoefSizeDiffRatio { get; set; } = 0.15F;

        /// <summary>
        /// 外框比较粗糙力度调整参数<br/>
        /// 此调整参数范围 0 ~ 10, 0 表示最精细（也最耗时），10 表示最粗糙（也最省时）, 此值的确定需要考虑的因素有：物料尽量靠近板子的外框线，物料与板子外框成 45&lt;度的倾斜角
        /// </summary>
        public int OutboxTuningAcc { get; set; }

        /// <summary>
        /// When false, ClassifySample switches OCR off even if the caller asks for it.
        /// </summary>
        public bool EnableOcr { get; set; } = true;

        public MaterialLib([NotNull] int[] scaleLevels, UseBoardSide useBoardSide = UseBoardSide.MaterialDefined,
            bool useCuda = false)
        {
            _scaleLevels = scaleLevels;
            UseCuda = useCuda;
            UseBoardSide = useBoardSide;
            // The CUDA environment is prepared once, at construction.
            if (useCuda) Tools.PrebuildCudaEnv();
        }

        /// <summary>
        /// Returns fault -1 when no items are loaded and fault -101 when cancellation is seen at a
        /// checkpoint. Any exception inside the try becomes fault -999 carrying its message.
        /// </summary>
        public ActionResultValue<ClassifySampleResult> ClassifySample([NotNull] IBitmapData dtSample, int thresh,
            [CanBeNull] IOcrProvider ocrProvider, bool useOcr, CopperLayerColor? overrideColor,
            CancellationToken cancellationToken)
        {
            if (_layerItems.Count < 1) return ActionResultValue<ClassifySampleResult>.CreateFault(-1, "NoItems");
            if (!EnableOcr) useOcr = false;

            // Resizes only when a ratio differs from 1 by more than 1e-5. The resized copy is
            // owned here and disposed in finally.
            var needDisposeDtSample =
                Math.Abs(ScaleRatioX - 1F) > 0.00001F || Math.Abs(ScaleRatioY - 1F) > 0.00001F;
            var dt = needDisposeDtSample ? dtSample.CvResize(ScaleRatioX, ScaleRatioY) : dtSample;
            try
            {
                using var colorExtractContext = new ColorExtractContext(dt, thresh, overrideColor, RemoveVerLine);
                var result = new ClassifySampleResult();
                // Orders candidates by layer color before matching. It reads the objects without
                // taking a reference.
                var fullNames = _layerItems.Values.OrderBy(d => d.UnsafeGetObject().LayerColor).Select(d => d.UnsafeGetObject().FullName).ToArray();
                result.TotalLayers = fullNames.Length;
                result.NumberOfItems2Adjust = NumberOfItems2Adjust;
                result.OutboxTuningAcc = OutboxTuningAcc;
                var timer = new Stopwatch();
                timer.Restart();

                // 1. 单一物料则不进行系数匹配
                CoefMatchResult[] coefMatchResults;
                // With only one layer there is nothing to rank, so it gets a fixed rate just under
                // 1. A missing or disposed entry leaves a default slot, whose zero rate later ends
                // the board loop.
                if (fullNames.Length == 1)
                {
                    coefMatchResults = new CoefMatchResult[fullNames.Length];
                    for (var i = 0; i < fullNames.Length; i++)
                    {
                        if(!_layerItems.TryGetValue(fullNames[i], out var layerItemEntry)) continue;
                        using var layerItemRef = layerItemEntry.GetObject();
                        if(layerItemRef.IsDisposed) continue;
                        coefMatchResults[i] = new CoefMatchResult(layerItemRef.Object.FullName, 0.999999F);
                    }
                    timer.Stop();
                    result.SetCoefMatchResult(coefMatchResults, timer.Elapsed);
                }
                else
                {
                    // 2. 多个匹配项则先进行系数匹配
                    coefMatchResults = CoefMatchResults(fullNames, colorExtractContext, cancellationToken);
                    timer.Stop();
                    result.SetCoefMatchResult(coefMatchResults, timer.Elapsed);
                }

                if (cancellationToken.IsCancellationRequested)
                    return ActionResultValue<ClassifySampleResult>.CreateFault(-101, "CancellationRequested");
                
                // 3. 进行板子匹配
                timer.Restart();
                var boardMatchResults = new SortedList<float, BoardMatchResult>(DefaultComparer<float>.Desc);
                var halfMaxCoefMatchRate = 0F;
                // Half the best coefficient rate becomes a second cutoff, next to
                // MinCoefMatchRate.
                if (coefMatchResults.Length > 0) halfMaxCoefMatchRate = coefMatchResults[0].CoefMatchRate / 2;

                // ReSharper disable once InconsistentNaming
                var iMaxBoardMatchRate = -1;
                var maxBoardMatchRate = 0F;
                // Board-matches at most NumberOfItems2Adjust candidates in coefficient order. For
                // example, with rates 0.95, 0.90 and 0.78 and a minimum of 0.8, the loop stops at
                // the third.
                for (var i = 0; i < Math.Min(result.CoefMatchResult.Count, NumberOfItems2Adjust); i++)
                {
                    if (cancellationToken.IsCancellationRequested)
                        return ActionResultValue<ClassifySampleResult>.CreateFault(-101, "CancellationRequested");
                    var matchResult = result.CoefMatchResult[i];
                    if (matchResult.CoefMatchRate < MinCoefMatchRate)
                    {
                        break;
                    }
                    if (matchResult.CoefMatchRate < halfMaxCoefMatchRate)
                    {
                        break;
                    }
                    // Offsets the sample outbox by half the size lost in resizing. For example, a
                    // width of 1000 resized to 900 gives X = 50; without resizing the offset is 0.
                    var sampleOutBoxGlobal = new PointF
                    {
                        X = (dtSample.Width - dt.Width) / 2.0F,
                        Y = (dtSample.Height - dt.Height) / 2.0F
                    };
                    using var counterpartRef = _layerItems[matchResult.FullName].GetObject();
                    
                    var boardMatchResult = counterpartRef.Object.BoardMatches(
                        colorExtractContext, sampleOutBoxGlobal, cancellationToken, ocrProvider, SizeDiffRatio, useOcr,
                        OutboxTuningAcc, Rotation180Diff, dt, false, LabelSearchRange);
                    if (!boardMatchResult.Success) continue;
                    var result1 = boardMatchResult.Data;
                    // An OCR match counts as a perfect board rate of 1.
                    var rate = result1.OcrMatched ? 1F : result1.BoardMatchRate;
                    if (rate > maxBoardMatchRate)
                    {
                        maxBoardMatchRate = rate;
                        iMaxBoardMatchRate = i;
                    }
                    while (boardMatchResults.ContainsKey(rate)) rate -= 0.00001F;
                    boardMatchResults.Add(rate, result1);
                    // An OCR match ends the search right after its result is stored.
                    if (result1.OcrMatched) break; // 放到后面，可以使用返回的 mat
                }
                timer.Stop();
                // Index into the coefficient list of the best board rate, or -1 if no board match
                // succeeded.
                result.CoefIndex = iMaxBoardMatchRate;

                // 4. 如果板子匹配多于一项，则板匹配率相差在 LabelSortDiff 以内的项按标签匹配率排序
                if (boardMatchResults.Count > 1 && LabelSortDiff > 0 && !boardMatchResults.Values[0].OcrMatched)
                {
                    var sortedBoardMatchResults = new SortedList<float, BoardMatchResult>(DefaultComparer<float>.Desc);
                    var min_ = boardMatchResults.Values;
                    // Uses the stored BoardMatchRate rather than the possibly nudged key. For
                    // example, with a diff of 0.001 the rates 0.950 and 0.9495 are re-sorted by
                    // label rate, while 0.940 ends the run.
                    var maxBoardMatchRate2 = min_[0].BoardMatchRate;
                    sortedBoardMatchResults.Add(min_[0].LabelMatchRate, min_[0]);
                    int j;
                    for (j = 1; j < min_.Count; j++)
                    {
                        if(maxBoardMatchRate2 - min_[j].BoardMatchRate > LabelSortDiff) break;
                        var labelMatchRate = min_[j].LabelMatchRate;
                        while (sortedBoardMatchResults.ContainsKey(labelMatchRate)) labelMatchRate -= 0.00001F;
                        sortedBoardMatchResults.Add(labelMatchRate, min_[j]);
                    }

                    var values = new List<BoardMatchResult>(min_.Count);
                    values.AddRange(sortedBoardMatchResults.Values);
                    // Results after the first one outside the window keep their board-rate order
                    // and follow the re-sorted group.
                    values.AddRange(boardMatchResults.Values.Skip(j));
                    result.SetBoardMatchResult(values, timer.Elapsed);
                }
                else
                {
                    result.SetBoardMatchResult(boardMatchResults.Values, timer.Elapsed);
                }

                if (result.Success)
                {
                    if (cancellationToken.IsCancellationRequested)
                        return ActionResultValue<ClassifySampleResult>.CreateFault(-101, "CancellationRequested");
                    // 匹配成功时，计算板面的亮暗度
                    using var counterpartRef = _layerItems[result.FullName].GetObject();
                    var layer = counterpartRef.Object;
                    ((Action) (() =>
                    {
                        if (layer.IsDisposed) return;
                        var cc = layer.LayerColor;
                        var index = -1;
                        // Only a layer color with exactly one non-zero channel selects a channel
                        // (V1→0, V2→1, V3→2). Mixed colors leave BoardDarkness and BoardBrightness
                        // unset.
                        if (cc.V1 > 0 && cc.V2 == 0 && cc.V3 == 0) index = 0;
                        if (cc.V1 == 0 && cc.V2 > 0 && cc.V3 == 0) index = 1;
                        if (cc.V1 == 0 && cc.V2 == 0 && cc.V3 > 0) index = 2;
                        if (index > -1)
                        {
                            // Reads from the unscaled input dtSample, not from the resized dt.
                            using var tmp = dtSample.CvExtractChannel(index);
                            using var subGray = tmp.getSubGray(result.OutBoxThumbnail, result.OutBoxAngle);
                            subGray.GetBrightDark(out var darkness, out var brightness);
                            result.BoardDarkness = darkness;
                            result.BoardBrightness = brightness;
                        }
                    }))();
                }

                return result.Success 
                    ? new ActionResultValue<ClassifySampleResult>(result)
                    : new ActionResultValue<ClassifySampleResult>(result, false, -1, "NoBoardMatch");
            }
            catch (Exception ex)
            {
                return new ActionResultValue<ClassifySampleResult>(-999, ex.Message, ex);
            }
            finally
            {
                if (needDisposeDtSample) dt.Dispose();
            }
        }

        /// <summary>
        /// Board-matches one named layer with the caller's rotation and the layer's PromotePrecise,
        /// without any coefficient stage. Only the first entry of the match data is kept. An
        /// unknown name returns fault -1 before any resizing.
        /// </summary>
        public ActionResultValue<ClassifySampleResult> SpecifySample([NotNull] IBitmapData dtSample, int thresh,
            string fullName, SpecifiedRotation rotation, CopperLayerColor? overrideColor,
            CancellationToken cancellationToken)
        {
            var result = new ClassifySampleResult();
            if (!_layerItems.TryGetValue(fullName, out var counterpart))
                return ActionResultValue<ClassifySampleResult>.CreateFault(-1, "资料不存在");

            using var counterpartRef = counterpart.GetObject();
            var counterpart_ = counterpartRef.Object;
            var needDisposeDtSample = Math.Abs(ScaleRatioX - 1F) > 0.00001F
                                      || Math.Abs(ScaleRatioY - 1F) > 0.00001F;
            var dt = needDisposeDtSample ? dtSample.CvResize(ScaleRatioX, ScaleRatioY) : dtSample;
            try
            {
                var sampleOutBoxGlobal = new PointF
                {
                    X = (dtSample.Width - dt.Width) / 2.0F,
                    Y = (dtSample.Height - dt.Height) / 2.0F
                };
                var timer = Stopwatch.StartNew();
                using var colorExtractContext = new ColorExtractContext(dt, thresh, overrideColor, RemoveVerLine);
                var r = counterpart_.BoardMatchWithRotation(colorExtractContext,
                    counterpart_.PromotePrecise, sampleOutBoxGlobal, rotation, 0F, cancellationToken, true);
                if (!r.Success) return new ActionResultValue<ClassifySampleResult>(r);
                result.SetBoardMatchResult(new[] {r.Data[0]}, timer.Elapsed);
                // Elapsed is read before the timer stops, so the recorded time excludes building
                // the result.
                timer.Stop();
                return ActionResultValue<ClassifySampleResult>.CreateSuccess(result);
            }
            catch (Exception ex)
            {
                return new ActionResultValue<ClassifySampleResult>(-999, ex.Message, ex);
            }
            finally
            {
                if (needDisposeDtSample) dt?.Dispose();
            }
        }

        public bool Contains([NotNull] string fullName) => _layerItems.ContainsKey(fullName);

        /// <summary>
        /// Init runs before insertion, so an exception from Init leaves the library unchanged. An
        /// existing item with the same FullName is disposed and replaced. When no exception occurs,
        /// the method returns true.
        /// </summary>
        public bool TryAddOrUpdateLayer(LayerItem layerItem)
        {
            layerItem.Init(_scaleLevels);
            _layerItems.AddOrUpdate(layerItem.FullName, _ => new AutoDisposableObj<LayerItem>(layerItem),
                (_, protectedObj) =>
                {
                    protectedObj.Dispose();
                    return new AutoDisposableObj<LayerItem>(layerItem);
                });
            return true;
        }

        public void Clear()
        {
            // Works from a snapshot so removal does not alter the live enumeration. Keys that
            // another thread has already removed are skipped.
            foreach (var kv in _layerItems.ToArray())
            {
                if (_layerItems.TryRemove(kv.Key, out var protectedObj))protectedObj?.Dispose();
            }
        }

        public string[] GetLoadedLayers() =>
            _layerItems.Values.Select(layer => layer.UnsafeGetObject().FullName).OrderBy(d => d).ToArray();

        /// <summary>
        /// Returns false for a null name, an unknown name or a null reference. Otherwise the action
        /// runs while the reference is held.
        /// </summary>
        public bool UseLayerItem(string fullName, Action<LayerItem> action)
        {
            if (fullName != null && _layerItems.TryGetValue(fullName, out var protectedObj))
            {
                using var itemRef = protectedObj.GetObject();
                if (itemRef == null) return false;
                action(itemRef.Object);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Narrows candidates level by level through _scaleLevels in their given order. Survivors
        /// of each level move on to the next one, and the sorted results of the last completed
        /// level are returned.
        /// </summary>
        [NotNull]
        private CoefMatchResult[] CoefMatchResults([NotNull] string[] layerNames, ColorExtractContext colorExtractContext,
            CancellationToken cancellationToken)
        {
            var parallelOptions = new ParallelOptions
            {
                MaxDegreeOfParallelism = CoefParallelism,
                CancellationToken = cancellationToken
            };
            var sortedCoefMatchRates = new SortedList<double, CoefMatchResult>(DefaultComparer<double>.Desc);
            var layerNames1 = new List<string>(layerNames.Length);
            layerNames1.AddRange(layerNames);
            var resultEntries = new List<Tuple<CoefMatchResult, LayerItem>>();
            // With a single scale level the kick rate is 0, so only failures and near-zero rates
            // are dropped.
            var kickRate = _scaleLevels.Length > 1 ? CoefKickRate : 0F;
            var sizeDiffRatio = CoefSizeDiffRatio;
            foreach (var scaleLevel in _scaleLevels)
            {
                if(cancellationToken.IsCancellationRequested) break;
                try
                {
                    var maxCoefMatchRate = 0F;
                    resultEntries.Clear();
                    // Runs under CoefParallelism and the token. Cancellation throws
                    // OperationCanceledException before the lists below are cleared, so the
                    // previous level's results survive and are returned.
                    Parallel.ForEach(layerNames1, parallelOptions, (layerItemName) =>
                    {
                        if(cancellationToken.IsCancellationRequested) return;
                        if(!_layerItems.TryGetValue(layerItemName, out var layerItemEntry)) return;
                        using var layerItemRef = layerItemEntry.GetObject();

                        var f = layerItemRef.Object.CoefMatch(colorExtractContext, scaleLevel, sizeDiffRatio);
                        if (!f.Success) return;
                        var coefMatch = f.Data;
                        var coefMatchRate = coefMatch.CoefMatchRate;
                        // Rates below 0.0001 are treated as no match.
                        if(coefMatchRate < 0.0001F) return;
                        // The lock guards both the shared list and maxCoefMatchRate across worker
                        // threads.
                        lock (resultEntries)
                        {
                            if (coefMatchRate > maxCoefMatchRate) maxCoefMatchRate = coefMatchRate;
                            resultEntries.Add(new Tuple<CoefMatchResult, LayerItem>(coefMatch, layerItemRef.Object));
                        }
                    });
                    
                    // 丢弃低匹配率项
                    layerNames1.Clear();
                    sortedCoefMatchRates.Clear();
                    // For example, a best rate of 0.9 with a kick rate of 0.88 gives 0.792, so a
                    // layer at 0.78 is dropped from later levels. Once a level leaves no
                    // survivors, later levels return an empty array.
                    var thresh = maxCoefMatchRate * kickRate;
                    foreach (var tuple in resultEntries)
                    {
                        var matchResult = tuple.Item1;
                        if(matchResult.CoefMatchRate < thresh)continue;
                        layerNames1.Add(tuple.Item2.FullName);
                        // 排序（降序）
                        var coefMatchRate = matchResult.CoefMatchRate;
                        while (sortedCoefMatchRates.ContainsKey(coefMatchRate)) coefMatchRate += 0.00001F;
                        sortedCoefMatchRates.Add(coefMatchRate, matchResult);
                    }
                }
                catch (OperationCanceledException)
                {
                    // ignored
                }
            }

            return sortedCoefMatchRates.Select(d => d.Value).ToArray();
        }

        public int Count => _layerItems.Count;
        public bool UseCuda { get; }
        public UseBoardSide UseBoardSide { get; }

        public void Dispose()
        {
            // Disposing the library disposes every item it still holds.
            Clear();
        }
    }
}
