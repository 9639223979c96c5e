/*
 * Runs a flaw inspection on the block held in BlockData and keeps the outcome in Result. Inspect
 * empties the old result and raises ClearResult. It then deskews and crops a clone of the sample
 * image and reduces one color channel with the threshold settings. FlawInspector first searches
 * for suspected flaws against the CAD block and, only if any exist, inspects them. Both passes'
 * positions are mapped back through the skew before InspectionFinished is raised.
 */
using DaldeZo.Common.Material;
using DaldeZo.Core.Camera;
using DaldeZo.Core.ImageMatch;
using DaldeZo.Core.Inspector;
using SysaLix.Imaging;
using SysaLix.Imaging.GDI;
using System.Drawing.Imaging;
using Utility;

namespace TestTool;

sealed class BlockContext
{
    const int MaxLineWidth = 50;
    const bool UseCUDA = false;

    public BlockData BlockData
    {
        get;
    }


    public BlockContext(BlockData blockData)
    {
        BlockData = blockData;
    }

    /// <summary>
    /// On a failed search it returns that failure and does not raise InspectionFinished, with
    /// Result left as the empty result created at the start; otherwise it returns OK.
    /// </summary>
    public SysaLix.Common.ActionResultValue Inspect()
    {
        // On the first call Result is the default struct with all fields null, so the
        // null-conditional disposes do nothing. Handlers of ClearResult then see the empty result,
        // not disposed images.
        Result.Dispose();
        Result = new();
        OnClearResult();

        var paramSet = BlockData.ParamSet;

        // A clone is what goes to SkewDib, so the image held in BlockData is not the object handed
        // to it.
        using var bmpData = BlockData.DIBSampleBlock.CloneData(true);

        var inspectionParams = paramSet.InspectionParams;
        // Settings are copied one to one. A null LineParamsExt becomes an empty array, and in each
        // entry only LineWidth is converted with MilToPixel and PixelSize.
        var flawParams = new FlawInspector.InspectParams
        {
            Line_HoleRatio = inspectionParams.LineHoleRatio,
            Line_WidthLargeRatio = inspectionParams.LineWidthLargeRatio,
            Line_WidthSmallRatio = inspectionParams.LineWidthSmallRatio,
            Line_DistanceSmallRatio = inspectionParams.LineDistanceSmallRatio,
            Line_ConvexRatio = inspectionParams.LineConvexRatio,
            Line_ConcaveRatio = inspectionParams.LineConcaveRatio,
            Line_ConcavePix = inspectionParams.LineConcavePix,
            Line_ConvexPix = inspectionParams.LineConvexPix,
            ResidualLength = inspectionParams.ResidualLength,
            Circles_CenDistanceRatio = inspectionParams.CirclesCenDistanceRatio,
            Pad_Convex = inspectionParams.PadConvex,
            Pad_Concave = inspectionParams.PadConcave,
            Pad_Radius = inspectionParams.PadRadius,
            Pad_RadiusRatio = inspectionParams.PadRadiusRatio,
            LargeArea_Convex = inspectionParams.LargeAreaConvex,
            LargeArea_Concave = inspectionParams.LargeAreaConcave,
            LargeArea_Hole = inspectionParams.LargeAreaHole,
            DrillHole_offset = inspectionParams.DrillHoleOffset,
            DrillHoleDamage_Angle = inspectionParams.DrillHoleDamageAngle,
            IsoStall_Convex = inspectionParams.IsoStallConvex,
            IsoStall_Concave = inspectionParams.IsoStallConcave,
            Ring_Convex = inspectionParams.RingConvex,
            Ring_Concave = inspectionParams.RingConcave,
            Base_ResidualLength = inspectionParams.BaseResidualLength,
            SMT_ConcavePix = inspectionParams.SmtPadConcave,
            SMT_ConvexPix = inspectionParams.SmtPadConvex,
            SMT_HoleLength = inspectionParams.SmtPadHoleLength,
            SMT_Radius = inspectionParams.SmtPadRadius,
            SMT_RadiusRatio = inspectionParams.SmtPadRadiusRatio,
            IsoStall_LargePix = inspectionParams.IsoStallLargePix,
            IsoStall_LargeRatio = inspectionParams.IsoStallLargeRatio,
            IsoStall_SmallPix = inspectionParams.IsoStallSmallPix,
            IsoStall_SmallRatio = inspectionParams.IsoStallSmallRatio,
            LineParamsExt = inspectionParams.LineParamsExt?.Select(d => new FlawInspector.InspectLineParamsExt
            {
                LineWidth = MilToPixel(d.LineWidth, paramSet.PixelSize),
                Line_HoleRatio = d.LineHoleRatio,
                Line_WidthLargeRatio = d.LineWidthLargeRatio,
                Line_WidthSmallRatio = d.LineWidthSmallRatio,
                Line_DistanceSmallRatio = d.LineDistanceSmallRatio,
                Line_ConvexRatio = d.LineConvexRatio,
                Line_ConcaveRatio = d.LineConcaveRatio,
                Line_ConcavePix = d.LineConcavePix,
                Line_ConvexPix = d.LineConvexPix
            }).ToArray() ?? []
        };

        // SkewLift drives the deskew, the crop and the coordinate mapping below, and
        // SampleBlockROI gives the base position.
        var blockInfo = new BlockInfo
        {
            BlockOffsetY = BlockData.BlockOffsetY,
            SkewLift = BlockData.BlockSkewLift,
            SampleOutBox = new()
            {
                ROI = BlockData.FullOutbox,
                Angle = BlockData.OutboxAngle
            },
            SampleBlockROI = BlockData.SampleBlockROI
        };

        using var cadImage = BlockData.CadBlock.CloneData(true);
        using var cadMask = BlockData.CadMaskBlock.CloneData(true);
        // SampleMask may be null; the using declaration accepts that, and FindSuspectedFlaws then
        // receives null.
        using var sampleMask = BlockData.SampleMask?.CloneData(true);


        // Skews by the negated lift, the same SkewLift that is added back to flaw rows below.
        FlawInspector.Algorithm.SkewDib(bmpData, -blockInfo.SkewLift);

        // Drops the bottom |SkewLift| rows whatever the sign: Height 500 with SkewLift -8 gives a
        // 492-row view. The view refers to bmpData and, being declared later, is disposed first.
        using var sample = bmpData.CreateSubRef(0, 0, bmpData.Width, bmpData.Height - Math.Abs(blockInfo.SkewLift));

        var thresh = paramSet.ThreshParam;
        // An empty threshold set is filled from a default ColorExtractParam before any of its
        // fields are read.
        if (thresh.IsEmpty)
        {
            thresh.From(new ColorExtractParam());
        }

        // Extracts the channel chosen by ColorChannel from the cropped view. clrData, after
        // thresholding, is what both flaw passes compare with the CAD block, the first through its
        // SampleBorder clone.
        using var clrData = Tools.ExtractChannel(sample, (uint)thresh.ColorChannel);
        Tools.Gray2MonoRemoveWeekEdge(clrData, thresh.Thresh1, thresh.Thresh2, thresh.EdgeWidth, thresh.KeepWeekResidual, thresh.RemoveResidualAtExtendBorder, false);

        // cadImage, cadMask and bmpData are also declared with using. The result keeps its own
        // copies of them, so they stay valid after Inspect returns.
        var result = new BlockResult
        {
            SampleBorder = clrData.CloneData(true),
            BasePos = new(blockInfo.SampleBlockROI.X, blockInfo.SampleBlockROI.Y),
            BlockCadImage = cadImage.CloneData(true),
            BlockCadMask = cadMask.CloneData(true),
            SampleBlock = bmpData.CloneData(true),
        };

        // MaskExpandTimes is rounded to even by Math.Round's default, so 2.5 gives 2 and 3.5 gives
        // 4. blockInCAD and noSearchIds from this call are handed on to the second pass.
        var sfRet = FlawInspector.Algorithm.FindSuspectedFlaws(cadImage,
               cadMask, result.SampleBorder, sampleMask, paramSet.PreCheckParams.MaxOffset,
               MaxLineWidth, paramSet.PreCheckParams.MinMatch,
               paramSet.PreCheckParams.MergeRadius, paramSet.PreCheckParams.SameTypeIgnoreRadius,
               (int)Math.Round(paramSet.PreCheckParams.MaskExpandTimes), paramSet.PreCheckParams.EnableSelectedMask,
               paramSet.PreCheckParams.MaxFlawNumPerBlock, paramSet.PreCheckParams.NoSearchAcc,
               out var blockInCAD, out var reposition_match, out result.SuspectedFlawList, out var noSearchIds);

        // The local result owns fresh image clones, so it is released here.
        if (!sfRet.Success)
        {
            result.Dispose();
            return sfRet;
        }

        result.BlockInCAD = blockInCAD;
        result.RepositionMatch = reposition_match;
        if (result.SuspectedFlawList.Length > 0)
        {
            for (int i = 0; i < result.SuspectedFlawList.Length; i++)
            {
                var rawx = result.SuspectedFlawList[i].FlawX;
                var rawy = result.SuspectedFlawList[i].FlawY;
                // A negative lift first shifts rows down by its size: SkewLift -8 turns rawy 100
                // into 108 before the column term is added.
                if (blockInfo.SkewLift < 0)
                    rawy -= blockInfo.SkewLift;
                // The skew term grows in proportion to the column. With Width 1000 and
                // SkewLift 8, rawx 500 adds 4 and rawx 1000 adds 8.
                rawy += rawx / clrData.Width * blockInfo.SkewLift;
                result.SuspectedFlawList[i].RawSampleX = rawx;
                result.SuspectedFlawList[i].RawSampleY = rawy;
                result.SuspectedFlawList[i].GlobalX = result.BasePos.X + rawx;
                result.SuspectedFlawList[i].GlobalY = result.BasePos.Y + rawy;
            }

            // Runs only when suspected flaws exist; with none, FlawList stays null until it is
            // defaulted below. blockParams is positional: corner leniency, edge width, isolate
            // surface distance.
            FlawInspector.Algorithm.Inspect(cadImage, cadMask, clrData,
            result.SuspectedFlawList, flawParams,
            blockInCAD, paramSet.IgnoreRadius, MaxLineWidth,
            out result.FlawList, noSearchIds,
            paramSet.DisableBrokenShortAtHole,
            paramSet.EnableDrillDetect,
            BlockData.DrillParam, BlockData.DrillCount,
            blockParams: [paramSet.CornerLeniencyRatio, thresh.EdgeWidth, paramSet.IsolateSurfaceJudgeDis],
            useDistortionCorrection: paramSet.EnableDistortionCorrection);


            var flawList = result.FlawList;
            if (flawList != null && flawList.Length > 0)
            {
                for (int i = 0; i < result.FlawList.Length; i++)
                {
                    var rawx = result.FlawList[i].FlawX;
                    var rawy = result.FlawList[i].FlawY;
                    if (blockInfo.SkewLift < 0)
                        rawy -= blockInfo.SkewLift;
                    var realx = rawx;
                    // Same skew mapping as for the suspected flaws.
                    var realy = rawy + rawx / clrData.Width * blockInfo.SkewLift;
                    result.FlawList[i].SampleX = realx;
                    result.FlawList[i].SampleY = realy;
                    result.FlawList[i].GlobalX = result.BasePos.X + realx;
                    result.FlawList[i].GlobalY = result.BasePos.Y + realy;
                }
            }
        }
        // Gives a non-null FlawList on success, possibly empty.
        result.FlawList ??= [];
        Result = result;

        OnInspectionFinished();

        return SysaLix.Common.ActionResultValue.OK;
    }

    /// <summary>
    /// Divides by pixelSize, then scales by 0.0254: 10 with pixelSize 2 gives 0.127. A pixelSize of
    /// 0 yields float infinity or NaN, not an exception.
    /// </summary>
    float MilToPixel(float value, float pixelSize) => value / pixelSize * 0.0254f;

    public void RestoreParamSet()
    {
        BlockData.Restore();
    }

    /// <summary>
    /// A struct with reference fields: every copy, including each read of Result, shares the same
    /// arrays and bitmaps. Disposing one copy releases the images for all of them.
    /// </summary>
    public struct BlockResult : IDisposable
    {
        public System.Drawing.Point BasePos;
        public System.Drawing.Point BlockInCAD;
        public float RepositionMatch;
        public FlawInspector.Flaw[] FlawList;
        public FlawInspector.SuspectedFlaw[] SuspectedFlawList;
        public SysaLix.Imaging.IBitmapData SampleBorder;
        public SysaLix.Imaging.IBitmapData BlockCadImage;
        public SysaLix.Imaging.IBitmapData BlockCadMask;
        public SysaLix.Imaging.IBitmapData SampleBlock;

        public void Dispose()
        {
            SampleBorder?.Dispose();
            BlockCadImage?.Dispose();
            BlockCadMask?.Dispose();
            SampleBlock?.Dispose();
        }
    }

    public BlockResult Result { get; private set; }
    public event EventHandler ClearResult;
    public event EventHandler InspectionFinished;

    void OnClearResult()
    {
        ClearResult?.Invoke(this, EventArgs.Empty);
    }

    void OnInspectionFinished()
    {
        InspectionFinished?.Invoke(this, EventArgs.Empty);
    }

    struct BlockInfo
    {
        public int BlockOffsetY;
        public int SkewLift;
        public OutBox SampleOutBox;
        public System.Drawing.Rectangle SampleBlockROI;
    }
}
