/*
 * Rubber-band selection: a press starts a rectangle, and each move updates its corner and
 * reselects objects live. The release selects once more, clears the drag state and raises
 * Finished. Selection converts both corners to real coordinates and tests each object's bounds
 * against the rectangle by intersection or containment. Selecting handlers can veto a match, and
 * every non-matching object is deselected. Paint outlines the rectangle in screen coordinates
 * while a drag is active.
 */
using SysaLix.EasyCanvas.ViewPorts;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace SysaLix.EasyCanvas.Tools
{
    public class RegionSelectionTool : ToolBase, IPaint
    {
        #region Properties

        /// <summary>
        /// StartPoint, EndPoint and PreviewPoint are control coordinates; EndPoint feeds selection
        /// and PreviewPoint feeds painting.
        /// </summary>
        protected Point StartPoint;
        protected Point EndPoint;
        protected Point PreviewPoint;

        #endregion

        public override string Name => "RegionSelectionTool";

        #region Mouse And Keyboard Event Handlers

        public override bool MouseDown(CanvasMouseEventArgs e)
        {
            IsDrawing = true;
            StartPoint = e.Location;
            return true;
        }

        public bool IsDrawing { get; protected set; }

        public Method CompareMethod { get; set; } = Method.Intersects;

        /// <summary>
        /// Order matters: Select runs before Reset clears the points, and Finished is raised last
        /// so handlers see the final selection.
        /// </summary>
        public override bool MouseUp(CanvasMouseEventArgs e)
        {
            EndPoint = e.Location;
            Select();
            Reset();
            OnFinished(e);
            return true;
        }

        private void OnFinished(CanvasMouseEventArgs mouseEventArgs)
        {
            Finished?.Invoke(this, mouseEventArgs);
        }

        /// <summary>
        /// 选择所有和选择区域相交的objects
        /// </summary>
        private void Select()
        {
            // Corners are normalized with min and max, so dragging in any direction gives the same
            // region.
            var realStartPt = Canvas.ViewPort.ToRealPoint(StartPoint);
            var realEndPt = Canvas.ViewPort.ToRealPoint(EndPoint);

            var l = Math.Min(realStartPt.X, realEndPt.X);
            var t = Math.Min(realStartPt.Y, realEndPt.Y);
            var r = Math.Max(realStartPt.X, realEndPt.X);
            var b = Math.Max(realStartPt.Y, realEndPt.Y);

            var region = RectangleF.FromLTRB(l, t, r, b);
            // Any mode other than Visible takes objects from every layer.
            IReadOnlyList<RoiObject> objects = SelectionLayerMode != LayerMode.Visible
                ? Canvas.GetAllObjects()
                : Canvas.Layers.Where(x => x.Visible).SelectMany(x => x.Objects).ToArray();

            foreach (var obj in objects)
            {
                var rect = obj.GetBounds();
                // Objects with empty bounds are skipped and keep their current selection state.
                if (rect.IsEmpty)
                {
                    continue;
                }

                // && binds tighter than ||, so one test applies per CompareMethod. Example: region
                // (0,0,10,10) and bounds (8,8,5,5) match under Intersects but not under Contains,
                // which needs the whole bounds inside.
                if (CompareMethod == Method.Contains && region.Contains(rect) ||
                    CompareMethod == Method.Intersects && region.IntersectsWith(rect))
                {
                    var e = OnSelecting(obj);
                    obj.Selected = e.CanSelect;
                }
                else
                {
                    // Everything that does not match is deselected, so objects selected before the
                    // drag lose their selection unless the region still covers them.
                    obj.Selected = false;
                }
            }
        }

        private void Reset()
        {
            IsDrawing = false;
            PreviewPoint = StartPoint = EndPoint = Point.Empty;
        }

        public override bool MouseMove(CanvasMouseEventArgs e)
        {
            // EndPoint and PreviewPoint are updated on every move, even when no drag is active,
            // but selection runs only while drawing.
            EndPoint = PreviewPoint = e.Location;
            if (IsDrawing)
            {
                Select();
            }
            return true;
        }

        public override bool MouseWheel(CanvasMouseEventArgs e)
        {
            return false;
        }

        public override bool KeyDown(KeyEventArgs e)
        {
            return false;
        }

        public override bool KeyUp(KeyEventArgs e)
        {
            return false;
        }

        #endregion

        public event EventHandler<CanvasMouseEventArgs> Finished;

        public void Paint(PaintContext e)
        {
            if (!IsDrawing)
            {
                return;
            }

            var startPt = StartPoint;
            var endPt = PreviewPoint;

            var l = Math.Min(startPt.X, endPt.X);
            var t = Math.Min(startPt.Y, endPt.Y);
            var r = Math.Max(startPt.X, endPt.X);
            var b = Math.Max(startPt.Y, endPt.Y);

            var rect = RectangleF.FromLTRB(l, t, r, b);

            // A drag with zero width or zero height draws nothing.
            if (rect.IsEmpty)
            {
                return;
            }

            // The points are control coordinates, so the outline is drawn under the screen
            // transform.
            e.TransformAction(TransformType.Screen, render =>
            {
                using var brush = render.CreateSolidColorBrush(Color.ToD2DColor());
                render.DrawRect(brush, 1, rect.ToD2DRectF());
            });
        }

        public Color Color { get; set; } = Color.DarkSeaGreen;

        public enum Method
        {
            Intersects,
            Contains
        }

        public event EventHandler<SelectionEventArgs> Selecting;

        /// <summary>
        /// CanSelect starts true; a handler that sets it to false leaves the matched object
        /// deselected.
        /// </summary>
        protected virtual SelectionEventArgs OnSelecting(RoiObject obj)
        {
            var e = new SelectionEventArgs(obj);
            Selecting?.Invoke(this, e);
            return e;
        }

        public class SelectionEventArgs : EventArgs
        {
            public bool CanSelect { get; set; } = true;

            public SelectionEventArgs(RoiObject obj)
            {
                Object = obj;
            }

            public RoiObject Object { get; }
        }

        public LayerMode SelectionLayerMode { get; set; } = LayerMode.Visible;

        public enum LayerMode
        {
            All,
            Visible
        }
    }
}
