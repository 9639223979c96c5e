// Stand-in for the SharpDX.Direct2D1 package: geometries kept as System.Drawing GraphicsPaths,
// drawn and hit-tested with GDI+.
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using SharpDX.Mathematics.Interop;
using GdiPointF = System.Drawing.PointF;

namespace SharpDX.Direct2D1
{
    public abstract class Geometry : Resource
    {
        internal Geometry(Factory factory) : base(factory)
        {
        }

        /// <summary>
        /// The figures that are filled and hit-tested (hollow figures are left out).
        /// </summary>
        internal abstract GraphicsPath FillPath { get; }

        /// <summary>
        /// Every figure, as outlined.
        /// </summary>
        internal abstract GraphicsPath StrokePath { get; }

        /// <summary>
        /// The flattening tolerance is ignored here, while Direct2D uses it when flattening curves
        /// for the test.
        /// </summary>
        public bool FillContainsPoint(RawVector2 point, RawMatrix3x2 worldTransform, float flatteningTolerance)
        {
            using (var path = (GraphicsPath)FillPath.Clone())
            using (var matrix = Gdi.ToMatrix(worldTransform))
            {
                path.Transform(matrix);
                return path.IsVisible(point.X, point.Y);
            }
        }

        /// <summary>
        /// The stroke style is ignored here, so dashes, caps and joins never change the result as
        /// they would in Direct2D. The flattening tolerance serves only as a minimum pen width.
        /// </summary>
        public bool StrokeContainsPoint(RawVector2 point, float strokeWidth, StrokeStyle strokeStyle,
            RawMatrix3x2 transform, float flatteningTolerance)
        {
            using (var path = (GraphicsPath)StrokePath.Clone())
            using (var matrix = Gdi.ToMatrix(transform))
            using (var pen = new System.Drawing.Pen(System.Drawing.Color.Black, Math.Max(strokeWidth, flatteningTolerance)))
            {
                path.Transform(matrix);
                return path.IsOutlineVisible(point.X, point.Y, pen);
            }
        }

        public RawRectangleF GetBounds()
        {
            var b = StrokePath.GetBounds();
            return new RawRectangleF(b.Left, b.Top, b.Right, b.Bottom);
        }
    }

    public class RectangleGeometry : Geometry
    {
        private readonly GraphicsPath _path = new GraphicsPath();

        public RectangleGeometry(Factory factory, RawRectangleF rectangle) : base(factory)
        {
            Rectangle = rectangle;
            _path.AddRectangle(Gdi.ToRect(rectangle));
        }

        public RawRectangleF Rectangle { get; }

        internal override GraphicsPath FillPath => _path;

        internal override GraphicsPath StrokePath => _path;

        protected override void DisposeCore() => _path.Dispose();
    }

    public class EllipseGeometry : Geometry
    {
        private readonly GraphicsPath _path = new GraphicsPath();

        public EllipseGeometry(Factory factory, Ellipse ellipse) : base(factory)
        {
            Ellipse = ellipse;
            var rx = Math.Abs(ellipse.RadiusX);
            var ry = Math.Abs(ellipse.RadiusY);
            _path.AddEllipse(ellipse.Point.X - rx, ellipse.Point.Y - ry, rx * 2, ry * 2);
        }

        public Ellipse Ellipse { get; }

        internal override GraphicsPath FillPath => _path;

        internal override GraphicsPath StrokePath => _path;

        protected override void DisposeCore() => _path.Dispose();
    }

    public class GeometryGroup : Geometry
    {
        private readonly GraphicsPath _fill;
        private readonly GraphicsPath _stroke;

        public GeometryGroup(Factory factory, FillMode fillMode, Geometry[] geometries) : base(factory)
        {
            FillMode = fillMode;
            var mode = fillMode == FillMode.Winding ? System.Drawing.Drawing2D.FillMode.Winding : System.Drawing.Drawing2D.FillMode.Alternate;
            _fill = new GraphicsPath(mode);
            _stroke = new GraphicsPath(mode);
            foreach (var geometry in geometries)
            {
                _fill.AddPath(geometry.FillPath, false);
                _stroke.AddPath(geometry.StrokePath, false);
            }
        }

        public FillMode FillMode { get; }

        internal override GraphicsPath FillPath => _fill;

        internal override GraphicsPath StrokePath => _stroke;

        protected override void DisposeCore()
        {
            _fill.Dispose();
            _stroke.Dispose();
        }
    }

    public class PathGeometry : Geometry
    {
        private readonly GraphicsPath _fill = new GraphicsPath();
        private readonly GraphicsPath _stroke = new GraphicsPath();

        public PathGeometry(Factory factory) : base(factory)
        {
        }

        internal override GraphicsPath FillPath => _fill;

        internal override GraphicsPath StrokePath => _stroke;

        public GeometrySink Open() => new GeometrySink(this);

        internal void AddFigure(List<GdiPointF> points, List<byte> types, bool filled, bool closed, System.Drawing.Drawing2D.FillMode mode)
        {
            if (points.Count < 1)
            {
                return;
            }

            if (closed)
            {
                types[types.Count - 1] |= (byte)PathPointType.CloseSubpath;
            }

            using (var figure = new GraphicsPath(points.ToArray(), types.ToArray(), mode))
            {
                _stroke.FillMode = mode;
                _stroke.AddPath(figure, false);
                if (filled)
                {
                    _fill.FillMode = mode;
                    _fill.AddPath(figure, false);
                }
            }
        }

        protected override void DisposeCore()
        {
            _fill.Dispose();
            _stroke.Dispose();
        }
    }

    /// <summary>
    /// Collects the figures of a PathGeometry; arcs become cubic Bézier curves.
    /// </summary>
    public class GeometrySink : DisposeBase
    {
        private readonly PathGeometry _geometry;
        private readonly List<GdiPointF> _points = new List<GdiPointF>();
        private readonly List<byte> _types = new List<byte>();
        private System.Drawing.Drawing2D.FillMode _fillMode = System.Drawing.Drawing2D.FillMode.Alternate;
        private bool _filled;
        private bool _open;

        internal GeometrySink(PathGeometry geometry)
        {
            _geometry = geometry;
        }

        public void SetFillMode(FillMode fillMode)
        {
            _fillMode = fillMode == FillMode.Winding ? System.Drawing.Drawing2D.FillMode.Winding : System.Drawing.Drawing2D.FillMode.Alternate;
        }

        public void BeginFigure(RawVector2 startPoint, FigureBegin figureBegin)
        {
            _points.Clear();
            _types.Clear();
            _points.Add(new GdiPointF(startPoint.X, startPoint.Y));
            _types.Add((byte)PathPointType.Start);
            _filled = figureBegin == FigureBegin.Filled;
            _open = true;
        }

        public void AddLine(RawVector2 point)
        {
            _points.Add(new GdiPointF(point.X, point.Y));
            _types.Add((byte)PathPointType.Line);
        }

        /// <summary>
        /// The arc's rotation angle is never read, so an arc of a rotated ellipse is built
        /// unrotated, while Direct2D rotates the ellipse by that angle.
        /// </summary>
        public void AddArc(ArcSegment arc)
        {
            var start = _points[_points.Count - 1];
            var rx = Math.Abs(arc.Size.Width);
            var ry = Math.Abs(arc.Size.Height);
            var end = new GdiPointF(arc.Point.X, arc.Point.Y);
            if (rx <= 0 || ry <= 0 || (start.X == end.X && start.Y == end.Y))
            {
                // A degenerate arc is a straight line, as in Direct2D.
                AddLine(arc.Point);
                return;
            }

            // Endpoint to centre form (axis-aligned ellipse); y grows downwards, so a clockwise
            // sweep is a growing angle.
            var dx = (start.X - end.X) / 2.0;
            var dy = (start.Y - end.Y) / 2.0;
            double a = rx, b = ry;
            var lambda = dx * dx / (a * a) + dy * dy / (b * b);
            if (lambda > 1)
            {
                a *= Math.Sqrt(lambda);
                b *= Math.Sqrt(lambda);
            }

            var num = a * a * b * b - a * a * dy * dy - b * b * dx * dx;
            var den = a * a * dy * dy + b * b * dx * dx;
            var coef = Math.Sqrt(Math.Max(0, num / den));
            var clockwise = arc.SweepDirection == SweepDirection.Clockwise;
            var large = arc.ArcSize == ArcSize.Large;
            if (large == clockwise)
            {
                coef = -coef;
            }

            var cxp = coef * a * dy / b;
            var cyp = -coef * b * dx / a;
            var cx = cxp + (start.X + end.X) / 2.0;
            var cy = cyp + (start.Y + end.Y) / 2.0;

            var theta1 = Math.Atan2((start.Y - cy) / b, (start.X - cx) / a);
            var theta2 = Math.Atan2((end.Y - cy) / b, (end.X - cx) / a);
            var sweep = theta2 - theta1;
            if (clockwise && sweep < 0)
            {
                sweep += 2 * Math.PI;
            }
            else if (!clockwise && sweep > 0)
            {
                sweep -= 2 * Math.PI;
            }

            var segments = Math.Max(1, (int)Math.Ceiling(Math.Abs(sweep) / (Math.PI / 2)));
            var step = sweep / segments;
            var k = 4.0 / 3.0 * Math.Tan(step / 4);
            var t = theta1;
            for (var i = 0; i < segments; i++)
            {
                var t2 = t + step;
                var p1 = new GdiPointF((float)(cx + a * Math.Cos(t) - k * a * Math.Sin(t)), (float)(cy + b * Math.Sin(t) + k * b * Math.Cos(t)));
                var p2 = new GdiPointF((float)(cx + a * Math.Cos(t2) + k * a * Math.Sin(t2)), (float)(cy + b * Math.Sin(t2) - k * b * Math.Cos(t2)));
                var p3 = i == segments - 1 ? end : new GdiPointF((float)(cx + a * Math.Cos(t2)), (float)(cy + b * Math.Sin(t2)));
                _points.Add(p1);
                _points.Add(p2);
                _points.Add(p3);
                _types.Add((byte)PathPointType.Bezier);
                _types.Add((byte)PathPointType.Bezier);
                _types.Add((byte)PathPointType.Bezier);
                t = t2;
            }
        }

        public void EndFigure(FigureEnd figureEnd)
        {
            if (!_open)
            {
                return;
            }

            _geometry.AddFigure(_points, _types, _filled, figureEnd == FigureEnd.Closed, _fillMode);
            _open = false;
        }

        public void Close()
        {
            EndFigure(FigureEnd.Open);
        }

        protected override void Dispose(bool disposing)
        {
        }
    }
}
