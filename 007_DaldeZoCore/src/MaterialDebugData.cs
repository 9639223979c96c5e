/*
 * Mutable parameter set for a material debug run: board side and identifiers, layer names and a
 * coefficient-scales string, then tuning values for matching, scaling, label search and outbox
 * handling, most with preset defaults. OutBoxThresh, LabelSortDiff, OutboxTuningAcc,
 * SizeDiffRatio's siblings aside, those three and Color have no initialiser and start at zero or
 * null.
 */
using System.Drawing;
using DaldeZo.Common;
using DaldeZo.Common.Dto;
using DaldeZo.Common.Material;
using DaldeZo.Core.Inspector;
using Utility;

namespace DaldeZo.Core;

public class MaterialDebugData 
{
    public BoardSide BoardSide { get; set; }
    public string BoardNO { get; set; }
   
    public string[] Layers { get; set; }

    public string BoardSideId { get; set; }
    public string CoefScales { get; set; }
    public UseBoardSide UseBoardSide { get; set; } = UseBoardSide.MaterialDefined;
    /// <summary>
    /// Both scale ratios start at 1, so scaling is neutral unless set.
    /// </summary>
    public float ScaleRatioX { get; set; } = 1;
    public float ScaleRatioY { get; set; } = 1;
    public int CoefScale { get; set; } = 10;
    public float MinCoefMatchRate { get; set; } = 0.5f;
    public int NumberOfItems2Adjust { get; set; } = 5;
    public float Rotation180Diff { get; set; } = 0.002f;
    public ColorExtractParam Color { get; set; }
    public int CoefParallelism { get; set; } = 6;
    public bool RemoveVerLine { get; set; } = true;
    public float CoefKickRate { get; set; } = 0.88f;
    public int BlankThresh { get; set; } = 50;
    public float SizeDiffRatio { get; set; }= 0.15f;
    public float CoefSizeDiffRatio { get; set; }= 0.15f;
    public int LabelSearchRange { get; set; } = 80;
    public int OutBoxThresh { get; set; }
    public float LabelSortDiff { get; set; }
    public int OutboxTuningAcc { get; set; }

}
