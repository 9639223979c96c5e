// Stand-in for the SharpDX.Direct2D1 package: the two Direct2D effects the canvas uses, computed
// with System.Drawing on the CPU.
using System;
using System.Drawing.Imaging;
using SharpDX.Mathematics.Interop;
using GdiBitmap = System.Drawing.Bitmap;
using GdiPixelFormat = System.Drawing.Imaging.PixelFormat;

namespace SharpDX.Direct2D1
{
    public abstract class Effect : Resource
    {
        private Image _input;
        private GdiBitmap _output;
        private object _outputKey;

        internal Effect(DeviceContext context) : base(context.Factory)
        {
        }

        /// <summary>
        /// The index and invalidate arguments are ignored and a single input is kept, whereas
        /// Direct2D stores one input per index.
        /// </summary>
        public void SetInput(int index, Image input, RawBool invalidate)
        {
            _input = input;
        }

        /// <summary>
        /// The input bitmap's pixels (an effect as input is drawn first).
        /// </summary>
        private GdiBitmap InputPixels(out int version)
        {
            // Only a Bitmap input gives pixels here. Another effect as input yields null and so no
            // output, though Direct2D accepts an effect's output as input.
            switch (_input)
            {
                case Bitmap bitmap:
                    version = bitmap.Version;
                    return bitmap.Pixels;
                default:
                    version = 0;
                    return null;
            }
        }

        /// <summary>
        /// The effect's result; made again only when the input or a property changed.
        /// </summary>
        internal GdiBitmap GetOutput()
        {
            var input = InputPixels(out var version);
            if (input == null)
            {
                return null;
            }

            var key = Tuple.Create(input, version, Settings());
            if (_output == null || !Equals(key, _outputKey))
            {
                _output?.Dispose();
                _output = Apply(input);
                _outputKey = key;
            }

            return _output;
        }

        /// <summary>
        /// The properties the output depends on.
        /// </summary>
        internal abstract object Settings();

        internal abstract GdiBitmap Apply(GdiBitmap input);

        protected override void DisposeCore()
        {
            _output?.Dispose();
            _output = null;
        }
    }
}

namespace SharpDX.Direct2D1.Effects
{
    /// <summary>
    /// Scales its input by ScaleAmount.
    /// </summary>
    public class Scale : Effect
    {
        public Scale(DeviceContext context) : base(context)
        {
        }

        public RawVector2 ScaleAmount { get; set; } = new RawVector2(1, 1);

        public ScaleInterpolationMode InterpolationMode { get; set; } = ScaleInterpolationMode.Linear;

        public float Sharpness { get; set; }

        internal override object Settings() => Tuple.Create(ScaleAmount.X, ScaleAmount.Y, InterpolationMode);

        /// <summary>
        /// Sharpness is ignored here, while Direct2D uses it in high-quality cubic interpolation
        /// mode.
        /// </summary>
        internal override GdiBitmap Apply(GdiBitmap input)
        {
            var width = Math.Max(1, (int)Math.Round(input.Width * ScaleAmount.X));
            var height = Math.Max(1, (int)Math.Round(input.Height * ScaleAmount.Y));
            var output = new GdiBitmap(width, height, GdiPixelFormat.Format32bppPArgb);
            using (var g = System.Drawing.Graphics.FromImage(output))
            using (var attributes = new ImageAttributes())
            {
                attributes.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);
                g.InterpolationMode = ToGdi(InterpolationMode);
                g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
                g.DrawImage(input, new System.Drawing.Rectangle(0, 0, width, height), 0, 0, input.Width, input.Height,
                    System.Drawing.GraphicsUnit.Pixel, attributes);
            }

            return output;
        }

        private static System.Drawing.Drawing2D.InterpolationMode ToGdi(ScaleInterpolationMode mode)
        {
            switch (mode)
            {
                case ScaleInterpolationMode.NearestNeighbor:
                    return System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                case ScaleInterpolationMode.Linear:
                    return System.Drawing.Drawing2D.InterpolationMode.Bilinear;
                case ScaleInterpolationMode.Cubic:
                    return System.Drawing.Drawing2D.InterpolationMode.Bicubic;
                default:
                    return System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            }
        }
    }

    /// <summary>
    /// Maps each colour channel through a transfer curve: the cubic Bézier from (0,0) to (1,1)
    /// with BlackPoint and WhitePoint as its control points (x input, y output).
    /// </summary>
    public class Brightness : Effect
    {
        public Brightness(DeviceContext context) : base(context)
        {
        }

        public RawVector2 WhitePoint { get; set; } = new RawVector2(1, 1);

        public RawVector2 BlackPoint { get; set; } = new RawVector2(0, 0);

        internal override object Settings() => Tuple.Create(WhitePoint.X, WhitePoint.Y, BlackPoint.X, BlackPoint.Y);

        /// <summary>
        /// The curve sampled for each of the 256 input levels.
        /// </summary>
        internal byte[] CreateTable()
        {
            var table = new byte[256];
            var filled = new bool[256];
            const int steps = 4096;
            for (var i = 0; i <= steps; i++)
            {
                var t = (double)i / steps;
                var u = 1 - t;
                var x = 3 * u * u * t * BlackPoint.X + 3 * u * t * t * WhitePoint.X + t * t * t;
                var y = 3 * u * u * t * BlackPoint.Y + 3 * u * t * t * WhitePoint.Y + t * t * t;
                var index = (int)Math.Round(Math.Max(0, Math.Min(1, x)) * 255);
                table[index] = (byte)Math.Round(Math.Max(0, Math.Min(1, y)) * 255);
                filled[index] = true;
            }

            // Levels the curve skipped take the nearest level below.
            for (var i = 1; i < 256; i++)
            {
                if (!filled[i])
                {
                    table[i] = table[i - 1];
                }
            }

            return table;
        }

        internal override GdiBitmap Apply(GdiBitmap input)
        {
            var table = CreateTable();
            var output = (GdiBitmap)input.Clone();
            var rect = new System.Drawing.Rectangle(0, 0, output.Width, output.Height);
            var data = output.LockBits(rect, ImageLockMode.ReadWrite, GdiPixelFormat.Format32bppArgb);
            try
            {
                unsafe
                {
                    for (var y = 0; y < data.Height; y++)
                    {
                        var p = (byte*)data.Scan0 + (long)data.Stride * y;
                        for (var x = 0; x < data.Width; x++, p += 4)
                        {
                            p[0] = table[p[0]];
                            p[1] = table[p[1]];
                            p[2] = table[p[2]];
                        }
                    }
                }
            }
            finally
            {
                output.UnlockBits(data);
            }

            return output;
        }
    }
}
