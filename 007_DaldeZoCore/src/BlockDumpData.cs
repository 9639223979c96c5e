/*
 * Mutable container for one block's board and side identifiers, material name, outbox rectangle
 * and angle, global block rectangle, camera, column and row indices, two integer offsets and a
 * ParamSet; it has no logic.
 */
using System.Drawing;
using DaldeZo.Core;
using DaldeZo.Core.Inspector;

namespace DaldeZo.Core;

public class BlockDumpData
{
    public string BoardNO { get; set; }
    public string BoardSideId { get; set; }
    public string MaterialFullName { get; set; }
    public Rectangle Outbox { get; set; }
    public float OutboxAngle { get; set; }
    public Rectangle BlockGlobalRect { get; set; }
    public int CamIndex { get; set; }
    public int ColIndex { get; set; }
    public int RowIndex { get; set; }
    public int BlockSkewLift { get; set; }
    public int BlockOffsetY { get; set; }
    public ParamSet ParamSet { get; set; }
}
