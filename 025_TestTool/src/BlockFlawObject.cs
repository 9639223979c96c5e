/*
 * Shows a flaw as a canvas circle of radius 15 centred on the flaw's sample coordinates. It is
 * drawn red by default, orange on hover and aqua when selected, all with a 2-pixel stroke. Both
 * move hooks are overridden with empty bodies, so calls to them leave the marker where it is.
 */
using SysaLix.EasyCanvas;
using SysaLix.EasyCanvas.Objects;
using SysaLix.EasyCanvas.Style;
using FlawInspector;
using System.Drawing;

namespace TestTool
{
    internal class BlockFlawObject : CircleObject
    {
        public Flaw Flaw { get; }
        public BlockFlawObject(Flaw flaw)
        {
            Flaw = flaw;

            ShowHandle = false;
            // Uses SampleX/SampleY, unlike GlobalBlockFlawObject, which uses the global
            // coordinates.
            Center = new PointF(flaw.SampleX, flaw.SampleY);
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
