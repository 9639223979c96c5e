// Stand-in for the SharpDX.Direct2D1 package: the enumerations and structures the canvas uses,
// with the values Direct2D gives them.
using System;
using SharpDX.Mathematics.Interop;

namespace SharpDX.Direct2D1
{
    public enum FactoryType
    {
        SingleThreaded = 0,
        MultiThreaded = 1,
    }

    public enum DebugLevel
    {
        None = 0,
        Error = 1,
        Warning = 2,
        Information = 3,
    }

    public enum AlphaMode
    {
        Unknown = 0,
        Premultiplied = 1,
        Straight = 2,
        Ignore = 3,
    }

    public enum RenderTargetType
    {
        Default = 0,
        Software = 1,
        Hardware = 2,
    }

    public enum RenderTargetUsage
    {
        None = 0,
        ForceBitmapRemoting = 1,
        GdiCompatible = 2,
    }

    public enum FeatureLevel
    {
        Level_DEFAULT = 0,
        Level_9 = 37120,
        Level_10 = 40960,
    }

    public enum PresentOptions
    {
        None = 0,
        RetainContents = 1,
        Immediately = 2,
    }

    public enum DeviceContextOptions
    {
        None = 0,
        EnableMultithreadedOptimizations = 1,
    }

    public enum BitmapInterpolationMode
    {
        NearestNeighbor = 0,
        Linear = 1,
    }

    public enum InterpolationMode
    {
        NearestNeighbor = 0,
        Linear = 1,
        Cubic = 2,
        MultiSampleLinear = 3,
        Anisotropic = 4,
        HighQualityCubic = 5,
    }

    public enum ScaleInterpolationMode
    {
        NearestNeighbor = 0,
        Linear = 1,
        Cubic = 2,
        MultiSampleLinear = 3,
        Anisotropic = 4,
        HighQualityCubic = 5,
    }

    /// <summary>
    /// Only SourceOver is defined in this stub, while Direct2D's composite mode enumeration has
    /// many more blending modes.
    /// </summary>
    public enum CompositeMode
    {
        SourceOver = 0,
    }

    public enum ExtendMode
    {
        Clamp = 0,
        Wrap = 1,
        Mirror = 2,
    }

    public enum FillMode
    {
        Alternate = 0,
        Winding = 1,
    }

    public enum FigureBegin
    {
        Filled = 0,
        Hollow = 1,
    }

    public enum FigureEnd
    {
        Open = 0,
        Closed = 1,
    }

    public enum SweepDirection
    {
        CounterClockwise = 0,
        Clockwise = 1,
    }

    public enum ArcSize
    {
        Small = 0,
        Large = 1,
    }

    public enum DashStyle
    {
        Solid = 0,
        Dash = 1,
        Dot = 2,
        DashDot = 3,
        DashDotDot = 4,
        Custom = 5,
    }

    public struct PixelFormat
    {
        public SharpDX.DXGI.Format Format;
        public AlphaMode AlphaMode;

        public PixelFormat(SharpDX.DXGI.Format format, AlphaMode alphaMode)
        {
            Format = format;
            AlphaMode = alphaMode;
        }
    }

    public struct RenderTargetProperties
    {
        public RenderTargetType Type;
        public PixelFormat PixelFormat;
        public float DpiX;
        public float DpiY;
        public RenderTargetUsage Usage;
        public FeatureLevel MinLevel;

        public RenderTargetProperties(PixelFormat pixelFormat)
            : this()
        {
            PixelFormat = pixelFormat;
        }
    }

    public struct HwndRenderTargetProperties
    {
        public IntPtr Hwnd;
        public Size2 PixelSize;
        public PresentOptions PresentOptions;
    }

    public struct BitmapProperties
    {
        public PixelFormat PixelFormat;
        public float DpiX;
        public float DpiY;

        public BitmapProperties(PixelFormat pixelFormat)
            : this()
        {
            PixelFormat = pixelFormat;
        }
    }

    public struct Ellipse
    {
        public RawVector2 Point;
        public float RadiusX;
        public float RadiusY;

        public Ellipse(RawVector2 center, float radiusX, float radiusY)
        {
            Point = center;
            RadiusX = radiusX;
            RadiusY = radiusY;
        }
    }

    public struct ArcSegment
    {
        public RawVector2 Point;
        public Size2F Size;
        public SweepDirection SweepDirection;
        public ArcSize ArcSize;
    }

    /// <summary>
    /// Only DashStyle and DashOffset exist here. Direct2D's stroke style properties also carry the
    /// start, end and dash caps, the line join and the miter limit.
    /// </summary>
    public struct StrokeStyleProperties
    {
        public DashStyle DashStyle;
        public float DashOffset;
    }
}
