/*
 * Shows a flaw as the same circle marker as BlockFlawObject: radius 15, red by default, orange on
 * hover, aqua when selected. It is centred on the flaw's global coordinates instead of its sample
 * coordinates. Both move hooks have empty bodies, so calls to them leave the marker in place.
 */
using SysaLix.EasyCanvas;
using SysaLix.EasyCanvas.Objects;
using SysaLix.EasyCanvas.Style;
using FlawInspector;
using System.Drawing;

namespace TestTool
{
    internal class GlobalBlockFlawObject : CircleObject
    {
        public Flaw Flaw { get; }
        public GlobalBlockFlawObject(Flaw flaw)
        {
            Flaw = flaw;

            ShowHandle = false;
            // GlobalX/GlobalY place this marker in the global coordinate space, not the sample
            // block's.
            Center = new PointF(flaw.GlobalX, flaw.GlobalY);
            Radius = 15;
            Style.Stroke.Color = Color.Red;
            Style.Stroke.StrokeWidth = 2;
            StyleHover.Stroke.Color = Color.Orange;
            StyleHover.Stroke.StrokeWidth = 2;
            StyleSelected.Stroke.Color = Color.Aqua;
            StyleSelected.Stroke.StrokeWidth = 2;
        }

        protected override void OffsetMove(PointOffsetEventArgs args, PointF offset)
        {
        }
        public override void MoveOffset(float x, float y)
        {
        }
    }
}
