/*
 * Direct2D and WinForms helpers: they switch a control to opaque self-painting, fill a path
 * geometry through its sink, run drawing code under a temporary transform, draw a cross, and build
 * or grow edge-based rectangles.
 */
using SharpDX.Direct2D1;
using System;
using System.Windows.Forms;
using Color = System.Drawing.Color;
using Mod = SharpDX.Mathematics.Interop.RawMatrix3x2;
using Rect = SharpDX.Mathematics.Interop.RawRectangleF;
using Vec2 = SharpDX.Mathematics.Interop.RawVector2;

namespace SysaLix.EasyCanvas
{
    public static class D2DSharpExt
    {
        public static void SetUserPaintStyle(this Control ctrl)
        {
            // SetStyle is protected on Control, so it is called through reflection. UserPaint,
            // Opaque and AllPaintingInWmPaint together leave every pixel to the control's own
            // paint handling and skip background erasing.
            ctrl.GetType().InvokeMember("SetStyle",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.InvokeMethod,
                null, ctrl, new object[] { ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.AllPaintingInWmPaint, true });
        }

        public static PathGeometry OpenAction(this PathGeometry geometry, Action<GeometrySink> action)
        {
            using (var sink = geometry.Open())
            {
                // Direct2D cannot draw the geometry until its sink is closed, so Close runs right
                // after the figures are added and before the geometry is returned.
                action(sink);
                sink.Close();
                return geometry;
            }
        }

        public static void TransformAction(this RenderTarget renderTarget, Action action)
        {
            // Captured first so that whatever transform the action sets, the previous one comes
            // back, even when the action throws.
            var originMatrix = renderTarget.Transform;
            try
            {
                action?.Invoke();
            }
            finally
            {
                renderTarget.Transform = originMatrix;
            }
        }

        public static void TransformAction(this RenderTarget renderTarget, SharpDX.Matrix3x2 matrix, Action action)
        {
            var originMatrix = renderTarget.Transform;
            try
            {
                // Replaces the current transform rather than multiplying onto it.
                renderTarget.Transform = matrix;
                action?.Invoke();
            }
            finally
            {
                renderTarget.Transform = originMatrix;
            }
        }

        public static void DrawCross(this RenderTarget renderTarget, Brush brush, float width, SharpDX.Vector2 center, float length)
        {
            // Two lines of full length 2*length meet at center, e.g. center (10,10) with length 5
            // span x 5..15 and y 5..15.
            renderTarget.DrawLine(new Vec2(center.X - length, center.Y), new Vec2(center.X + length, center.Y), brush);

            renderTarget.DrawLine(new Vec2(center.X, center.Y - length), new Vec2(center.X, center.Y + length), brush);
        }

        public static SharpDX.Mathematics.Interop.RawRectangleF Expand(this Rect rect, float padding)
        {
            // Every edge moves outward, so width and height each grow by 2*padding.
            return new Rect(rect.Left - padding, rect.Top - padding, rect.Right + padding, rect.Bottom + padding);
        }

        public static Rect CreateRect(System.Drawing.PointF center, float width, float height)
        {
            // e.g. center (100, 50), width 20 and height 10 give Left 90, Top 45, Right 110,
            // Bottom 55.
            return new Rect(center.X - width / 2, center.Y - height / 2, center.X + width / 2, center.Y + height / 2);
        }
    }
}
