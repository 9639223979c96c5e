/*
 * Extension helpers that build Direct2D render targets, bitmaps, brushes, geometries and stroke
 * styles from this library's types, and draw with them. GDI bitmaps reach Direct2D through a
 * packed 32-bit buffer of width times height times 4 bytes. That buffer is filled either by
 * premultiplying locked 32bppArgb rows or by GdiDrawingHelper.ConvertTo32Bit, then copied with a
 * pitch of width times 4. Render targets and bitmaps built here use CompatiblePixelFormat.
 * DrawGeometry ties the style classes together by turning a GeometryStyle into a fill brush, an
 * outline brush and a stroke style for one draw call.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using SysaLix.EasyCanvas.Style;
using SharpDX.Direct2D1;
using SharpDX.Mathematics.Interop;
using Ellipse = SharpDX.Direct2D1.Ellipse;
using RectangleF = SharpDX.RectangleF;
using PixelFormat = SharpDX.Direct2D1.PixelFormat;
using Bitmap = SharpDX.Direct2D1.Bitmap;
using Brush = SharpDX.Direct2D1.Brush;
using Matrix3x2 = SharpDX.Matrix3x2;

namespace SysaLix.EasyCanvas
{
    public static class SharpDXExt
    {
        public static float ToRadian(this float angle)
        {
            return angle * 3.1415925f / 180;
        }

        /// <summary>
        /// B8G8R8A8 with premultiplied alpha, so pixel data copied into these bitmaps needs its
        /// color channels already multiplied by alpha.
        /// </summary>
        public static readonly PixelFormat CompatiblePixelFormat =
            new PixelFormat(SharpDX.DXGI.Format.B8G8R8A8_UNorm, AlphaMode.Premultiplied);

        /// <summary>
        /// The pixel size is fixed to width and height at creation.
        /// </summary>
        public static WindowRenderTarget CreateWindowRenderTarget(this Factory factory, IntPtr handle, int width,
            int height)
        {
            // Create render target properties
            RenderTargetProperties renderProperties = new RenderTargetProperties(CompatiblePixelFormat);

            // Create hwnd render target
            HwndRenderTargetProperties winProperties = new HwndRenderTargetProperties
            {
                Hwnd = handle,
                PixelSize = new SharpDX.Size2(width, height),
                PresentOptions = PresentOptions.None
            };

            return new WindowRenderTarget(factory, renderProperties, winProperties);
        }

        public static Bitmap CreateSharedBitmap(this RenderTarget renderTarget, Bitmap d2dBitmap)
        {
            return new Bitmap(renderTarget, d2dBitmap);
        }


        public static SolidColorBrush CreateSolidColorBrush(this RenderTarget renderTarget, RawColor4 color)
        {
            return new SolidColorBrush(renderTarget, color);
        }

        /// <summary>
        /// GDI位图更新到Direct2D12位图
        /// </summary>
        public static Bitmap UpdateBitmap(this Bitmap bitmap, System.Drawing.Bitmap bmp, IntPtr cache)
        {
            // A caller-supplied cache is reused, is never freed here, and must hold at least
            // Width*Height*4 bytes. Without one, a buffer of that size is allocated and then freed
            // in the finally block, even when the conversion or copy throws. Example: a 100 by 50
            // bitmap needs 20000 bytes and is copied with a pitch of 400.
            var allocated = false;

            if (cache == IntPtr.Zero)
            {
                allocated = true;
                cache = Marshal.AllocHGlobal(bmp.Width * bmp.Height * 4);
            }

            try
            {
                GdiDrawingHelper.ConvertTo32Bit(bmp, cache);
                bitmap.CopyFromMemory(cache, bmp.Width * 4);
            }
            finally
            {
                if (allocated)
                {
                    Marshal.FreeHGlobal(cache);
                }
            }

            // Returns the same bitmap so calls can be chained.
            return bitmap;
        }
        /// <summary>
        /// Copies locked straight-alpha 32bppArgb rows into a packed buffer, premultiplied.
        /// </summary>
        internal static void CopyPremultiplied(System.Drawing.Imaging.BitmapData data, IntPtr packed)
        {
            // One managed row of Width*4 bytes is reused for every line. Rows are read at Scan0
            // plus y*Stride, which may include padding, and written back to back at y*Width*4 so
            // the output has no gaps.
            var row = new byte[data.Width * 4];
            for (var y = 0; y < data.Height; y++)
            {
                Marshal.Copy(IntPtr.Add(data.Scan0, y * data.Stride), row, 0, row.Length);
                for (var i = 0; i < row.Length; i += 4)
                {
                    // 32bppArgb stores bytes as B, G, R, A, so offset 3 is alpha and the first
                    // three bytes are scaled. Adding 127 before dividing by 255 rounds to the
                    // nearest value: 200 at alpha 128 gives (25600+127)/255 = 100. Alpha 255
                    // leaves a channel unchanged and alpha 0 zeroes it.
                    int a = row[i + 3];
                    row[i] = (byte)((row[i] * a + 127) / 255);
                    row[i + 1] = (byte)((row[i + 1] * a + 127) / 255);
                    row[i + 2] = (byte)((row[i + 2] * a + 127) / 255);
                }
                Marshal.Copy(row, 0, IntPtr.Add(packed, y * row.Length), row.Length);
            }
        }

        /// <summary>
        /// GDI位图创建到Direct2D12位图
        /// </summary>
        public static Bitmap CreateBitmap(this RenderTarget renderTarget, System.Drawing.Bitmap bmp)
        {
            // Freed in the finally block on both paths, which runs only after CopyFromMemory has
            // consumed the buffer.
            var cache1 = IntPtr.Zero;
            try
            {
                // 32bppArgb pixels are premultiplied row by row from the locked GDI bits into a
                // packed buffer. Every other format goes through a packed 32-bit conversion first.
                if (bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppArgb)
                {
                    var d2dBitmap = new Bitmap(renderTarget, bmp.Size.ToD2DSize2(),
                        new BitmapProperties
                        {
                            DpiX = bmp.HorizontalResolution,
                            DpiY = bmp.VerticalResolution,
                            PixelFormat = CompatiblePixelFormat
                        });

                    cache1 = Marshal.AllocHGlobal(bmp.Width * bmp.Height * 4);
                    // Copied to a local for the lambda. The Direct2D copy runs inside the
                    // locked-bits callback, right after premultiplying, and before the finally
                    // block frees the buffer.
                    var packed = cache1;
                    GdiDrawingHelper.LockBitsAction(bmp, System.Drawing.Imaging.ImageLockMode.ReadOnly, data =>
                    {
                        CopyPremultiplied(data, packed);
                        d2dBitmap.CopyFromMemory(packed, bmp.Width * 4);
                    });

                    return d2dBitmap;
                }

                // Other formats are left to ConvertTo32Bit to fill the packed buffer, which is
                // then copied as is.
                cache1 = Marshal.AllocHGlobal(bmp.Width * bmp.Height * 4);
                GdiDrawingHelper.ConvertTo32Bit(bmp, cache1);

                var d2dBitmap2 = new Bitmap(renderTarget, bmp.Size.ToD2DSize2(),
                    new BitmapProperties()
                    {
                        DpiX = bmp.HorizontalResolution,
                        DpiY = bmp.VerticalResolution,
                        PixelFormat = CompatiblePixelFormat
                    });
                d2dBitmap2.CopyFromMemory(cache1, bmp.Width * 4);
                return d2dBitmap2;
            }
            finally
            {
                if (cache1 != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(cache1);
                }
            }
        }

        /// <summary>
        /// Creates a bitmap of the given size in CompatiblePixelFormat; unlike the GDI overload, no
        /// DPI is set.
        /// </summary>
        public static Bitmap CreateBitmap(this RenderTarget renderTarget, Size size)
        {
            return new Bitmap(renderTarget, size.ToD2DSize2(),
                new BitmapProperties()
                {
                    PixelFormat = CompatiblePixelFormat
                });
        }

        #region Geometry

        public static RectangleGeometry CreateRectangleGeometry(this Factory factory, RawRectangleF rect)
        {
            return new RectangleGeometry(factory, rect);
        }
        public static RectangleGeometry CreateRectangleGeometry(this Factory factory, float x, float y, float w, float h)
        {
            return new RectangleGeometry(factory, new RectangleF(x, y, w, h));
        }
        public static EllipseGeometry CreateEllipseGeometry(this Factory factory, Ellipse ellipse)
        {
            return new EllipseGeometry(factory, ellipse);
        }
        public static PathGeometry CreatePathGeometry(this Factory factory)
        {
            return new PathGeometry(factory);
        }
        public static GeometryGroup CreateGeometryGroup(this Factory factory, FillMode fillMode, params Geometry[] geometry)
        {
            return new GeometryGroup(factory, fillMode, geometry);
        }

        public static StrokeStyle CreateStrokeStyle(this SharpDX.Direct2D1.Factory factory, StrokeStyleProperties properties, params float[] dashes)
        {
            return new StrokeStyle(factory, properties, dashes);
        }
        /// <summary>
        /// Maps LineStyle to a Direct2D dash style; any value without a case, such as Solid or
        /// None, falls back to Solid. Only Custom passes DashData, whose lengths Direct2D reads in
        /// multiples of the stroke width. So the default {5,4} at width 2 draws 10-unit dashes with
        /// 8-unit gaps.
        /// </summary>
        public static StrokeStyle CreateStrokeStyle(this SharpDX.Direct2D1.Factory factory, StrokeLineStyle style)
        {
            var dash = DashStyle.Solid;
            switch (style.LineStyle)
            {
                case LineStyle.Dash:
                    dash = DashStyle.Dash;
                    break;
                case LineStyle.Dot:
                    dash = DashStyle.Dot;
                    break;
                case LineStyle.DashDot:
                    dash = DashStyle.DashDot;
                    break;
                case LineStyle.Custom:
                    dash = DashStyle.Custom;
                    break;
            }

            if (dash != DashStyle.Custom)
            {
                return new StrokeStyle(factory, new StrokeStyleProperties { DashStyle = dash });
            }
            return new StrokeStyle(factory, new StrokeStyleProperties { DashStyle = dash }, style.DashData);
        }

        /// <summary>
        /// Uses only the stroke color; width and dash pattern are applied at draw time.
        /// </summary>
        public static Brush CreateBrush(this RenderTarget renderTarget, StrokeLineStyle style)
        {
            return new SolidColorBrush(renderTarget, style.Color.ToD2DColor());
        }

        public static void DrawLine(this RenderTarget renderTarget, Brush brush, float strokeWidth, RawVector2 p1, RawVector2 p2)
        {
            renderTarget.DrawLine(
                point0: p1,
                point1: p2,
                brush: brush,
                strokeWidth: strokeWidth);
        }

        public static void DrawRect(this RenderTarget renderTarget, Brush brush, float strokeWidth, RawRectangleF rect)
        {
            renderTarget.DrawRectangle(rect, brush, strokeWidth);
        }
        public static void DrawEllipse(this RenderTarget renderTarget, Brush brush, float strokeWidth, Ellipse ellipse)
        {
            renderTarget.DrawEllipse(ellipse, brush, strokeWidth);
        }

        /// <summary>
        /// The fill is drawn before the outline so the stroke sits on top. The fill is skipped
        /// unless FillType is Color, and the outline is skipped for LineStyle.None, so a style with
        /// both off draws nothing. Brushes and the stroke style are created and disposed on every
        /// call.
        /// </summary>
        public static void DrawGeometry(this RenderTarget renderTarget, Geometry geometry, GeometryStyle style)
        {
            if(geometry == null) return;

            if (style.Fill.FillType == FillType.Color)
            {
                using var fillBrush = new SolidColorBrush(renderTarget, style.Fill.Color.ToD2DColor());
                renderTarget.FillGeometry(geometry, fillBrush);
            }

            if (style.Stroke.LineStyle != LineStyle.None)
            {
                using var outlineBrush = new SolidColorBrush(renderTarget, style.Stroke.Color.ToD2DColor());
                using var strokeStyle = renderTarget.Factory.CreateStrokeStyle(style.Stroke);
                renderTarget.DrawGeometry(geometry, outlineBrush, style.Stroke.StrokeWidth, strokeStyle);
            }
        }
        #endregion

        public static SharpDX.Vector2 TransformPoint(this RawMatrix3x2 matrix, RawVector2 p)
        {
            return Matrix3x2.TransformPoint(matrix, p);
        }
        public static SharpDX.Vector2 TransformPoint(this Matrix3x2 matrix, RawVector2 p)
        {
            return Matrix3x2.TransformPoint(matrix, p);
        }

        /// <summary>
        /// SharpDX multiplies row vectors, so matrix * Translation applies the translation after
        /// the existing transform. For example, a scale of 2 followed by Translation(10, 0) maps
        /// (1, 1) to (2, 2) and then to (12, 2).
        /// </summary>
        public static Matrix3x2 Translation(this RawMatrix3x2 matrix, RawVector2 p)
        {
            return matrix * Matrix3x2.Translation(p);
        }
        public static Matrix3x2 Translation(this RawMatrix3x2 matrix, float x, float y)
        {
            return matrix * Matrix3x2.Translation(x, y);
        }

        public static Matrix3x2 Translation(this Matrix3x2 matrix, RawVector2 p)
        {
            return matrix * Matrix3x2.Translation(p);
        }
        public static Matrix3x2 Translation(this Matrix3x2 matrix, float x, float y)
        {
            return matrix * Matrix3x2.Translation(x, y);
        }


        /// <summary>
        /// Only 32bppArgb is accepted, and other formats throw NotSupportedException. Locked rows
        /// are copied straight from Scan0 with the source stride, so no intermediate buffer is
        /// needed.
        /// </summary>
        public static void Update(this Bitmap bmpDst, System.Drawing.Bitmap bmp)
        {
            if (bmp.PixelFormat != System.Drawing.Imaging.PixelFormat.Format32bppArgb)
            {
                throw new NotSupportedException("Only Format32bppArgb");
            }

            GdiDrawingHelper.LockBitsAction(bmp, System.Drawing.Imaging.ImageLockMode.ReadOnly, srcData =>
            {
                bmpDst.CopyFromMemory(srcData.Scan0, srcData.Stride);
            });
        }
    }
}
