/*
 * Inspects image blocks on a pool of worker threads and writes each outcome into the block's
 * BlockContextResult. BlockContextInspector hands queued BlockContext items to a BlockingQueueTask
 * that runs Inspect. For each block, Inspect deskews the sample, reshapes the CAD block in place
 * (corner cutting, then erode or expand by the etch factor) and thresholds one colour channel to
 * mono. It then runs a pre-check for suspected flaws and a detailed inspection, and maps every
 * flaw into sample, global and global-CAD coordinates. Processed fires for every item, whether it
 * finished, was canceled or failed. Start, Cancel and Wait pass straight through to the worker.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using FlawInspector;
using DaldeZo.Common;
using DaldeZo.Common.Dto;
using DaldeZo.Common.Material;
using DaldeZo.Core;
using DaldeZo.Core.Blocks;
using DaldeZo.Core.Inspector;
using DaldeZo.Core.Services;
using DaldeZo.Device;
using SysaLix.Briterio.Threading;
using SysaLix.Imaging;
using SysaLix.Log;
using Utility;

namespace DaldeZo.InspectorServer.Services.InspectorServer
{
    /// <summary>
    /// 检测任务的分块检测器 v2
    /// </summary>
    internal sealed class BlockContextInspector
    {
        /// <summary>
        /// Built with Inspect as its handler and threadCount threads, so Inspect can run on several
        /// blocks at the same time.
        /// </summary>
        private readonly BlockingQueueTask<BlockContext> _worker;
        /// <summary>
        /// Optional; when it is null, no flaw gets Ignore, IgnoreReason or Tag set.
        /// </summary>
        private readonly IFlawFilter _filterFilter;
        /// <summary>
        /// Read only by the SkewDib call.
        /// </summary>
        private readonly bool _useCuda = false;

        /// <summary>
        /// 初始化 <see cref="BlockContextInspector"/> 的新实例
        /// </summary>
        /// <param name="threadCount"></param>
        /// <param name="filterFilter"></param>
        public BlockContextInspector(int threadCount, IFlawFilter filterFilter = null, bool useCuda = false)
        {
            _filterFilter = filterFilter;
            _useCuda = useCuda;
            _worker = new BlockingQueueTask<BlockContext>(Inspect, threadCount, 0, true);
        }

        public int QueueLength => _worker.QueueLength;

        public void Start()
        {
            _worker.Start();
        }

        public void Cancel()
        {
            _worker.Cancel();
        }

        public bool Wait(int timeout) => _worker.Wait(timeout);

        public void Wait() => _worker.Wait();

        /// <summary>
        /// Returns false at once if the worker no longer accepts items; otherwise it makes a single
        /// attempt bounded by timeout.
        /// </summary>
        public bool TryAdd(BlockContext context, int timeout)
        {
            return _worker.CanAdd && _worker.TryAdd(context, timeout);
        }

        /// <summary>
        /// Retries in 200 ms attempts until one succeeds or the token is canceled. CanAdd is
        /// checked only once, before the loop, so it returns false either when adding was already
        /// closed or when cancellation came first.
        /// </summary>
        public bool Add(BlockContext context, CancellationToken cancellationToken)
        {
            if (!_worker.CanAdd) return false;
            while (!cancellationToken.IsCancellationRequested)
            {
                if (!_worker.TryAdd(context, 200))
                {
                    continue;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Raised on the worker thread once per dequeued item, after its result has been filled in
        /// or marked canceled or errored.
        /// </summary>
        public event EventHandler<BlockContext> Processed;

        /// <summary>
        /// Lets the catch blocks below handle corrupted-state exceptions such as access violations
        /// from the pointer-based image routines.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private void Inspect(int threadIndex, BlockContext contextData, CancellationToken cancellationToken)
        {
            // 分析结果
            var context = contextData.BlockContextResult;
            // Any exception not caught further in is logged and recorded on the result, and the
            // finally block still raises Processed.
            try
            {
                // Cancellation is read from the block's own token rather than the worker's token
                // parameter. It is checked again before the pre-check and before the detailed
                // inspection, so a canceled block skips the remaining costly stages.
                if (contextData.CancellationToken.IsCancellationRequested)
                {
                    context.SetCanceled();
                    return;
                }

                var ctx = contextData;
                var paramSet = contextData.ParamSet;
                // The sample is deskewed in place using the negated lift.
                Algorithm.SkewDib(ctx.SampleDib, -ctx.ImageServerBlock.SkewLift, _useCuda); // 纠正图像偏移
                // The view drops |SkewLift| rows from the bottom; for a 2000-row sample and a lift
                // of -5 it covers 1995 rows. It is disposed when the method exits, and both the
                // channel extraction and the flaw filter read it.
                using var crtSampleDib = ctx.SampleDib.CreateSubRef(0, 0, ctx.SampleDib.Width, ctx.SampleDib.Height - Math.Abs(ctx.ImageServerBlock.SkewLift));

                Flaw[] flaws;
                var cadData = contextData.CadBlockData;
                // The routine gets the CAD block's raw buffer (Scan0, width, stride, height), and
                // later calls read that same buffer. Corner cutting, erosion and expansion
                // therefore change the CAD block held in the context's CadBlockData.
                Tools.cutCornor(cadData.CadBlock.Scan0,
                    cadData.CadBlock.Width,
                    cadData.CadBlock.Stride,
                    cadData.CadBlock.Height,
                    paramSet.PreCheckParams.CutCADConvexCornerSize,
                    paramSet.PreCheckParams.CutCADConcaveCornerSize);

                // The etch factor is rounded to whole pixels. 1.6 rounds to 2 and erodes by 2,
                // -0.4 rounds to 0 and changes nothing, and -2.5 rounds to -2 (round-to-even) and
                // expands by 2.
                int etch = (int)Math.Round(paramSet.EtchFactor);
                if (etch > 0)
                {
                    Tools.erode(cadData.CadBlock.Scan0,
                        cadData.CadBlock.Width,
                        cadData.CadBlock.Stride,
                        cadData.CadBlock.Height,
                        etch);
                }
                else if (etch < 0)
                {
                    Tools.expand(cadData.CadBlock.Scan0,
                        cadData.CadBlock.Width,
                        cadData.CadBlock.Stride,
                        cadData.CadBlock.Height,
                        -etch);
                }

                // An empty threshold setting is filled from a default ColorExtractParam before its
                // channel, thresholds and edge width are read.
                var colorData = paramSet.ThreshParam;
                if (colorData.IsEmpty)
                {
                    colorData.From(new ColorExtractParam());
                }

                // One channel of the cropped sample becomes a grayscale image, which the inner
                // finally disposes.
                var sampleGray1 = Tools.ExtractChannel(crtSampleDib, (uint)colorData.ColorChannel);
                try
                {
                    // The mono result is read back from sampleGray1, so the conversion works on
                    // that image in place.
                    Tools.Gray2MonoRemoveWeekEdge(
                        sampleGray1, colorData.Thresh1, colorData.Thresh2,
                        colorData.EdgeWidth,
                        colorData.KeepWeekResidual,
                        colorData.RemoveResidualAtExtendBorder
                        , false
                        , true
                    );

                    // A clone goes onto the result, which disposes it in its own Dispose. The
                    // clone feeds the pre-check, while sampleGray1 itself is passed to
                    // Algorithm.Inspect and then disposed.
                    context.SampleGray = sampleGray1.CloneData(true);

                    if (contextData.CancellationToken.IsCancellationRequested)
                    {
                        context.SetCanceled();
                        return;
                    }

                    // Matches the CAD block and masks against the mono sample. It outputs where
                    // the block sits in the CAD, a match score, the suspected flaws and their
                    // statuses.
                    var preCheckResult = Algorithm.FindSuspectedFlaws(
                        cadData.CadBlock,
                        cadData.CadMaskBlock,
                        context.SampleGray,
                        cadData.SampleMaskBlock,
                        paramSet.PreCheckParams.MaxOffset,
                        paramSet.MaxLineWidth,
                        paramSet.PreCheckParams.MinMatch,
                        paramSet.PreCheckParams.MergeRadius,
                        paramSet.PreCheckParams.SameTypeIgnoreRadius,
                        (int)Math.Round(paramSet.PreCheckParams.MaskExpandTimes),
                        paramSet.PreCheckParams.EnableSelectedMask,
                        paramSet.PreCheckParams.MaxFlawNumPerBlock, // 最大Flaw数量
                        paramSet.PreCheckParams.NoSearchAcc,
                        out var blockInCad,
                        out var reposition,
                        out var suspectedList,
                        out var suspectedStatus);
                    // The position and score are stored only on success; otherwise the result
                    // keeps BlockInCad at the empty point and RepositionMatch at 0, yet the
                    // suspected list is still used below.
                    if (preCheckResult)
                    {
                        context.BlockInCad = blockInCad;
                        context.RepositionMatch = reposition;
                    }

                    // With no suspected flaws the detailed inspection is skipped and the result
                    // gets this empty array.
                    flaws = Array.Empty<Flaw>();
                    if (suspectedList.Length > 0)
                    {
                        try
                        {
                            if (contextData.CancellationToken.IsCancellationRequested)
                            {
                                context.SetCanceled();
                                return;
                            }

                            // Positional array: Algorithm.Inspect receives these five values in
                            // this order, so reordering them changes their meaning.
                            int[] limit =
                            {
                                paramSet.CornerLeniencyRatio,
                                colorData.EdgeWidth,
                                paramSet.IsolateSurfaceJudgeDis,
                                paramSet.ThinLineCAD,
                                paramSet.ThinLineMin,
                            };
                            // Classifies the suspected flaws against the CAD using the converted
                            // thresholds, drill data and the positional limits.
                            Algorithm.Inspect(
                                cadData.CadBlock, cadData.CadMaskBlock, sampleGray1, suspectedList, ConvertParam(paramSet),
                                blockInCad, paramSet.IgnoreRadius, paramSet.MaxLineWidth, out flaws, suspectedStatus,
                                paramSet.DisableBrokenShortAtHole, paramSet.EnableDrillDetect,
                                contextData.DrillParams, contextData.DrillCount, limit, paramSet.EnableDistortionCorrection);
                        }
                        catch (AccessViolationException aex)
                        {
                            // An access violation marks the result as errored, but execution
                            // continues: flaws are still mapped and the flaw and suspected lists
                            // still stored. Other exceptions go to the outer catch and skip those
                            // assignments.
                            context.SetError(aex);
                        }

                        // Each flaw gets sample, global and global-CAD coordinates, plus a filter
                        // verdict when a filter is set.
                        for (int i = 0; i < flaws.Length; i++)
                        {
                            var sampleX = flaws[i].FlawX;
                            var sampleY = flaws[i].FlawY;

                            // With a negative lift, Y moves down by its magnitude; a lift of -5
                            // turns FlawY 100 into 105.
                            if (ctx.ImageServerBlock.SkewLift < 0) sampleY -= ctx.ImageServerBlock.SkewLift;
                            var sx2 = sampleX;
                            // The skew is re-applied in proportion to the column: X divided by the
                            // block width times the lift. For width 1000, lift 5 and X 2500, Y gains
                            // 12.5.
                            var sy2 = sampleY + (sampleX / ctx.ImageServerBlock.Width) * ctx.ImageServerBlock.SkewLift;
                            flaws[i].SampleX = sx2;
                            flaws[i].SampleY = sy2;
                            // Global position is the block ROI origin captured in BasePos plus the
                            // adjusted sample coordinates.
                            flaws[i].GlobalX = context.BasePos.X + sx2;
                            flaws[i].GlobalY = context.BasePos.Y + sy2;

                            var cadFlaw = new PointF(flaws[i].BlockCadX, flaws[i].BlockCadY);
                            // CAD-block coordinates become global CAD coordinates using the
                            // centre, angle and size recorded in CadBlockData.
                            Algorithm.CadBlock2Global(contextData.CadBlockData.CadBlockCenter, contextData.CadBlockData.CadBlockAngle, contextData.CadBlockData.CadBlockSize, ref cadFlaw);
                            flaws[i].GlobalCadX = cadFlaw.X;
                            flaws[i].GlobalCadY = cadFlaw.Y;

                            if (_filterFilter != null)
                            {
                                // The filter checks the deskewed, cropped image, so it is given
                                // the flaw's own FlawX/FlawY rather than sampleY or sx2/sy2.
                                flaws[i].Ignore = _filterFilter.CanIgnore(crtSampleDib, new Point((int)flaws[i].FlawX, (int)flaws[i].FlawY), out var tag, out var ignoreReason);
                                flaws[i].IgnoreReason = ignoreReason;
                                flaws[i].Tag = tag;
                            }
                        }
                    }

                    // Only reached when no earlier exit occurred; canceled or failed blocks keep
                    // the default empty arrays.
                    context.FlawList = flaws;
                    context.SuspectedFlawList = suspectedList;
                }
                finally
                {
                    // Only the extracted channel is released here; the clone in SampleGray stays
                    // until the result is disposed.
                    sampleGray1?.Dispose();
                }
            }
            catch (Exception ex)
            {
                // The log entry carries the block id and message; the result stores the exception
                // and an "EX->" prefixed message.
                LoggerHelper.Error("分块分析错误 | " + contextData.ImageServerBlock.GetNewId() + " | " + ex.Message, ex);
                context.SetError(ex);
            }
            finally
            {
                // Placed in finally so even early returns on cancellation raise Processed exactly
                // once per item.
                OnProcessed(contextData);
            }
        }

        /// <summary>
        /// For Gray, the offset is added and clamped to 0..255, then written to the one channel
        /// given by SelectedChannel (0, 1 or 2); GrayValue 250 with add 10 stores 255. Any other
        /// channel index leaves all values at their defaults. For Color, the three values and their
        /// tolerances are copied.
        /// </summary>
        private CopperLayerColor ConvertColorInfo(ColorExtractParam colorData, int add = 0)
        {
            var layerInfo = new CopperLayerColor();
            switch (colorData.ColorType)
            {
                case ColorType.Gray:
                {
                    var grayValue = colorData.GrayValue + add;
                    if (grayValue < 0) grayValue = 0;
                    if (grayValue > 255) grayValue = 255;
                    switch (colorData.SelectedChannel)
                    {
                        case 0:
                            layerInfo.V1 = (byte)grayValue;
                            break;
                        case 1:
                            layerInfo.V2 = (byte)grayValue;
                            break;
                        case 2:
                            layerInfo.V3 = (byte)grayValue;
                            break;
                    }

                    break;
                }
                case ColorType.Color:
                {
                    layerInfo.V1 = colorData.ColorValue1;
                    layerInfo.V2 = colorData.ColorValue2;
                    layerInfo.V3 = colorData.ColorValue3;
                    layerInfo.Err1 = colorData.ErrValue1;
                    layerInfo.Err2 = colorData.ErrValue2;
                    layerInfo.Err3 = colorData.ErrValue3;
                    break;
                }
            }

            return layerInfo;
        }

        /// <summary>
        /// Copies the inspection settings field by field into the parameter type Algorithm.Inspect
        /// expects. Per-line-width extension entries have their LineWidth converted with
        /// MilToPixel, and a null list becomes an empty array.
        /// </summary>
        private InspectParams ConvertParam(ParamSet paramSet)
        {
            var rawParam = paramSet.InspectionParams;
            var ip = new InspectParams();
            ip.Line_HoleRatio = rawParam.LineHoleRatio;
            ip.Line_WidthLargeRatio = rawParam.LineWidthLargeRatio;
            ip.Line_WidthSmallRatio = rawParam.LineWidthSmallRatio;
            ip.Line_DistanceSmallRatio = rawParam.LineDistanceSmallRatio;
            ip.Line_ConvexRatio = rawParam.LineConvexRatio;
            ip.Line_ConcaveRatio = rawParam.LineConcaveRatio;
            ip.Line_ConcavePix = rawParam.LineConcavePix;
            ip.Line_ConvexPix = rawParam.LineConvexPix;
            ip.ResidualLength = rawParam.ResidualLength;
            ip.Circles_CenDistanceRatio = rawParam.CirclesCenDistanceRatio;
            ip.Pad_Convex = rawParam.PadConvex;
            ip.Pad_Concave = rawParam.PadConcave;
            ip.Pad_Radius = rawParam.PadRadius;
            ip.Pad_RadiusRatio = rawParam.PadRadiusRatio;
            ip.LargeArea_Convex = rawParam.LargeAreaConvex;
            ip.LargeArea_Concave = rawParam.LargeAreaConcave;
            ip.LargeArea_Hole = rawParam.LargeAreaHole;
            ip.DrillHole_offset = rawParam.DrillHoleOffset;
            ip.DrillHoleDamage_Angle = rawParam.DrillHoleDamageAngle;
            ip.IsoStall_Convex = rawParam.IsoStallConvex;
            ip.IsoStall_Concave = rawParam.IsoStallConcave;
            ip.Ring_Convex = rawParam.RingConvex;
            ip.Ring_Concave = rawParam.RingConcave;
            ip.Base_ResidualLength = rawParam.BaseResidualLength;
            ip.SMT_ConcavePix = rawParam.SmtPadConcave;
            ip.SMT_ConvexPix = rawParam.SmtPadConvex;
            ip.SMT_HoleLength = rawParam.SmtPadHoleLength;
            ip.SMT_Radius = rawParam.SmtPadRadius;
            ip.SMT_RadiusRatio = rawParam.SmtPadRadiusRatio;
            ip.IsoStall_LargePix = rawParam.IsoStallLargePix;
            ip.IsoStall_LargeRatio = rawParam.IsoStallLargeRatio;
            ip.IsoStall_SmallPix = rawParam.IsoStallSmallPix;
            ip.IsoStall_SmallRatio = rawParam.IsoStallSmallRatio;
            ip.LargeArea_Concave_Isolate = rawParam.LargeAreaConcaveIsolate;
            ip.LargeArea_Convex_Isolate = rawParam.LargeAreaConvexIsolate;
            ip.AlmostShortDis = rawParam.AlmostShortDis;
            ip.LineParamsExt = rawParam.LineParamsExt?.Select(d => new
                InspectLineParamsExt()
                {
                    LineWidth = MilToPixel(d.LineWidth, paramSet.PixelSize),
                    Line_HoleRatio = d.LineHoleRatio,
                    Line_WidthLargeRatio = d.LineWidthLargeRatio,
                    Line_WidthSmallRatio = d.LineWidthSmallRatio,
                    Line_DistanceSmallRatio = d.LineDistanceSmallRatio,
                    Line_ConvexRatio = d.LineConvexRatio,
                    Line_ConcaveRatio = d.LineConcaveRatio,
                    Line_ConcavePix = d.LineConcavePix,
                    Line_ConvexPix = d.LineConvexPix,
                }).ToArray() ?? Array.Empty<InspectLineParamsExt>();
            return ip;
        }

        /// <summary>
        /// Divides by the pixel size and scales by 0.0254: LineWidth 10 with PixelSize 0.0127 gives
        /// 20.
        /// </summary>
        private float MilToPixel(float value, float pixelSize) => value / pixelSize * 0.0254f;

        private void OnProcessed(BlockContext e)
        {
            Processed?.Invoke(this, e);
        }
    }

    /// <summary>
    /// Holds one block's inspection output and status flags. It owns SampleGray, which its Dispose
    /// releases.
    /// </summary>
    internal sealed class BlockContextResult : IDisposable
    {
        public BlockContext Context { get; }

        public Point BasePos { get; }

        public Point BlockInCad { get; set; }

        /// <summary>
        /// 前处理的灰度图像
        /// </summary>
        public IBitmapData SampleGray { get; set; }

        /// <summary>
        /// 缺陷集
        /// </summary>
        public Flaw[] FlawList { get; set; } = Array.Empty<Flaw>();

        /// <summary>
        /// 缺陷集
        /// </summary>
        public SuspectedFlaw[] SuspectedFlawList { get; set; } = Array.Empty<SuspectedFlaw>();

        /// <summary>
        /// 分块置信度
        /// </summary>
        public float RepositionMatch { get; set; } = 0;

        /// <summary>
        /// 是否取消
        /// </summary>
        public bool IsCanceled { get; private set; }

        /// <summary>
        /// 是否有错误 
        /// </summary>
        public bool HasError { get; private set; }

        /// <summary>
        /// 错误内容
        /// </summary>
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// 错误异常
        /// </summary>
        public Exception Exception { get; private set; }

        public byte[] SampleJpeg { get; set; }

        public BlockContextResult(BlockContext context)
        {
            Context = context;
            // Fixed at construction from the block ROI; Inspect adds it to every flaw's sample
            // position.
            BasePos = context.BlockRoi.Location;
        }

        /// <summary>
        /// 设置为已取消
        /// </summary>
        public void SetCanceled()
        {
            IsCanceled = true;
        }

        /// <summary>
        /// 设置有错误
        /// </summary>
        /// <param name="ex"></param>
        public void SetError(Exception ex)
        {
            // This overload prefixes the exception message with "EX->", while the string overload
            // stores its message unchanged. Neither one clears IsCanceled.
            HasError = true;
            Exception = ex;
            ErrorMessage = "EX->" + ex.Message;
        }

        public void SetError(string message, Exception exception = null)
        {

            HasError = true;
            ErrorMessage = message;
            Exception = exception;
        }

        /// <summary>
        /// Releases the grayscale image and drops the JPEG bytes, but keeps the flaw lists
        /// readable.
        /// </summary>
        public void Dispose()
        {
            IsDisposed = true;
            SampleGray?.Dispose();
            SampleJpeg = null;
        }

        public bool IsDisposed { get; private set; }
    }
}
