/*
 * Immutable record of one label-template match: the layer's full name, the match rate, the out box
 * with its angle, and the position where the mark was found.
 */
using System.Diagnostics;
using System.Drawing;

namespace Utility
{
    [DebuggerDisplay("{FullName} {LabelMatchRate}")]
    public struct LabelMatchResult
    {
        public LabelMatchResult(string fullName, float labelMatchRate, Rectangle outBox, float outBoxAngle, PointF findMarkPos)
        {
            FullName = fullName;
            LabelMatchRate = labelMatchRate;
            OutBox = outBox;
            OutBoxAngle = outBoxAngle;
            FindMarkPos = findMarkPos;
        }

        public string FullName { get; }
        public Rectangle OutBox { get; }
        public float OutBoxAngle { get; }
        public float LabelMatchRate { get; }
        public PointF FindMarkPos { get; }
    }
}
