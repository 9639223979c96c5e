/*
 * Holds an outer box rectangle and its float rotation angle.
 */
using System.Drawing;

namespace TestTool
{
    class Param3
    {
        public Rectangle Outbox { get; set; }
        public float OutboxAngle { get; set; }

    }
}
