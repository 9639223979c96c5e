using System.Runtime.InteropServices;

// The 14 pixel layouts: fields are declared in memory order, packed with no padding.
namespace SysaLix.Imaging
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Gray_8U : IPixel
    {
        public byte Gray;

        public Gray_8U(byte gray)
        {
            Gray = gray;
        }

        public override string ToString() => $"Gray:{Gray}";
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Gray_8S : IPixel
    {
        public sbyte Gray;

        public override string ToString() => $"Gray:{Gray}";
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Gray_16U : IPixel
    {
        public ushort Gray;

        public override string ToString() => $"Gray:{Gray}";
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Gray_16S : IPixel
    {
        public short Gray;

        public override string ToString() => $"Gray:{Gray}";
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Gray_32S : IPixel
    {
        public int Gray;

        public override string ToString() => $"Gray:{Gray}";
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Gray_32F : IPixel
    {
        public float Gray;

        public override string ToString() => $"Gray:{Gray}";
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RGB_8U : IPixel
    {
        public byte R;
        public byte G;
        public byte B;

        public override string ToString() => $"R:{R} G:{G} B:{B}";
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RGB_16U : IPixel
    {
        public ushort R;
        public ushort G;
        public ushort B;

        public override string ToString() => $"R:{R} G:{G} B:{B}";
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BGR_8U : IPixel
    {
        public byte B;
        public byte G;
        public byte R;

        public BGR_8U(byte b, byte g, byte r)
        {
            B = b;
            G = g;
            R = r;
        }

        public override string ToString() => $"B:{B} G:{G} R:{R}";
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BGR_16U : IPixel
    {
        public ushort B;
        public ushort G;
        public ushort R;

        public override string ToString() => $"B:{B} G:{G} R:{R}";
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ARGB_8U : IPixel
    {
        public byte A;
        public byte R;
        public byte G;
        public byte B;

        public override string ToString() => $"A:{A} R:{R} G:{G} B:{B}";
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ARGB_16U : IPixel
    {
        public ushort A;
        public ushort R;
        public ushort G;
        public ushort B;

        public override string ToString() => $"A:{A} R:{R} G:{G} B:{B}";
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BGRA_8U : IPixel
    {
        public byte B;
        public byte G;
        public byte R;
        public byte A;

        public BGRA_8U(byte b, byte g, byte r, byte a)
        {
            B = b;
            G = g;
            R = r;
            A = a;
        }

        public override string ToString() => $"B:{B} G:{G} R:{R} A:{A}";
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BGRA_16U : IPixel
    {
        public ushort B;
        public ushort G;
        public ushort R;
        public ushort A;

        public override string ToString() => $"B:{B} G:{G} R:{R} A:{A}";
    }
}
