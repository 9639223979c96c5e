/*
 * Mutable record of one detection for a material layer: names, a thumbnail and a full outbox with
 * angle, label and full match rates, status, colour extraction parameters, pixel size, last error,
 * a rotation setting (Auto by default) and brightness and darkness values for the sample and the
 * board.
 */
using System.Drawing;
using DaldeZo.Common;
using DaldeZo.Common.Material;
using DaldeZo.Core;
using Utility;

namespace DaldeZo.Core;

public class DetectionData 
{
    public string MaterialName { get; set; }
    public string LayerName { get; set; }
    public Rectangle ThumbnailOutbox { get; set; }
    public Rectangle FullOutbox { get; set; }
    public float OutboxAngle { get; set; }
    public bool IsSpecifyMaterialName { get; set; }
    
    public float LabelMatchRate { get; set; }
    public float FullMatchRate { get; set; }
    public DetectionStatus DetectionStatus { get; set; }
    public ColorExtractParam DetectionColorExtractParam { get; set; }
    public float PixelSize { get; set; }

    public string LastError { get; set; }
    public SpecifiedRotation SpecifiedRotation { get; set; } =Utility.SpecifiedRotation.Auto;
    public int SampleBoardBrightness { get; set; }
    public int SampleBoardDarkness { get; set; }
    public int BoardBrightness { get; set; }
    public int BoardDarkness { get; set; }
}
