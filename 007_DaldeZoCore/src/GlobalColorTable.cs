/*
 * Three shared 256-entry palettes, built once in the static constructor, that map 8-bit gray
 * values to BGRA colours. Each starts from a base table (identity gray for the ODB and border
 * palettes, default entries for the sample mask), and then specific indices are overridden with
 * fixed colours. The arrays sit in private static fields and are wrapped in PaletteMapper
 * instances exposed as read-only properties.
 */
using System.Drawing;
using DaldeZo.Common.Material;
using SysaLix.Imaging;
using SysaLix.Imaging.GDI;
using SysaLix.Imaging.PixelMapper.Gray8U;

namespace DaldeZo.Core;

public static class GlobalColorTable
{
    public static PaletteMapper OdbMapper { get; }
    public static PaletteMapper OdbSampleMask { get; }
    public static PaletteMapper BorderMapper { get; }

    private static readonly BGRA_8U[] colorOdbMapper;
    private static readonly BGRA_8U[] colorOdbSampleMask;
    private static readonly BGRA_8U[] colorBorderMapper;

    static GlobalColorTable()
    {
        colorOdbMapper = new BGRA_8U[256];
        for (int i = 0; i < colorOdbMapper.Length; i++)
        {
            colorOdbMapper[i] = new BGRA_8U((byte)i, (byte)i, (byte)i, 255);
        }

        // These fixed entries replace identity values; indices 150 to 152 are set to the same gray
        // they already held.
        colorOdbMapper[0] = Color.FromArgb(42, 32, 28).ToBGRA_8U();
        colorOdbMapper[150] = Color.FromArgb(150, 150, 150).ToBGRA_8U();
        colorOdbMapper[151] = Color.FromArgb(151, 151, 151).ToBGRA_8U();
        colorOdbMapper[152] = Color.FromArgb(152, 152, 152).ToBGRA_8U();
        colorOdbMapper[160] = Color.FromArgb(230, 164, 114).ToBGRA_8U();
        colorOdbMapper[170] = Color.FromArgb(125, 171, 86).ToBGRA_8U();
        colorOdbMapper[180] = Color.FromArgb(230, 164, 114).ToBGRA_8U();
        colorOdbMapper[255] = Color.FromArgb(230, 164, 114).ToBGRA_8U();
        // This loop runs after the fixed entries, so indices 200 to 254 all become gray 150; 255
        // keeps its colour because the loop stops before it, and 160 to 180 lie below the range.
        for (int i = 200; i < 255; i++)
        {
            colorOdbMapper[i] = Color.FromArgb(150, 150, 150).ToBGRA_8U();
        }

        OdbMapper = new PaletteMapper(colorOdbMapper);

        colorOdbSampleMask = new BGRA_8U[256];
        for (int i = 0; i < colorOdbSampleMask.Length; i++)
        {
            // Every index except 255 keeps this default entry.
            colorOdbSampleMask[i] = new BGRA_8U();
        }

        // Index 255 is the only coloured entry in the mask; it is magenta with its alpha set to 0.
        colorOdbSampleMask[255] = Color.FromArgb(0, Color.Magenta).ToBGRA_8U();
        OdbSampleMask = new PaletteMapper(colorOdbSampleMask);

        colorBorderMapper = new BGRA_8U[256];
        for (int i = 0; i < colorBorderMapper.Length; i++)
        {
            colorBorderMapper[i] = new BGRA_8U((byte)i, (byte)i, (byte)i, 255);
        }

        // Identity gray except 127 green, 128 magenta and 255, which shares the colour of ODB
        // entries 160, 180 and 255.
        colorBorderMapper[127] = Color.Green.ToBGRA_8U();
        colorBorderMapper[128] = Color.Magenta.ToBGRA_8U();
        colorBorderMapper[255] = Color.FromArgb(230, 164, 114).ToBGRA_8U();
        BorderMapper = new PaletteMapper(colorBorderMapper);
    }
}
