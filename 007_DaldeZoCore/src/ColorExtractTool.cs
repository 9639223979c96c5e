/*
 * Extension methods that turn a colour image into an 8-bit gray layer image. The parameters are
 * mapped onto a CopperLayerColor key of three channel values and three tolerances, which
 * Tools.getLayerFromDIB uses to fill a new buffer the size of the input. The Bitmap overload wraps
 * the GDI bitmap in an adapter and forwards to the IBitmapData overload.
 */
using System.Drawing;
using DaldeZo.Common.Material;
using SysaLix.Imaging;
using SysaLix.Imaging.GDI;
using Utility;

namespace DaldeZo.Core;

public static class ColorExtractTool
{
    /// <summary>
    /// Builds a colour key from the parameters and extracts a new 8-bit gray layer image the same
    /// size as the input; the input is not modified.
    /// </summary>
    public static IBitmapData Extract(this IBitmapData data, ColorExtractParam colorData)
    {
        var paramColorData = new CopperLayerColor();
        // Any ColorType other than the two handled below leaves the key exactly as a fresh
        // CopperLayerColor holds it.
        switch (colorData.ColorType)
        {
            case ColorType.GrayDeviation:
            {
                // Only the channel chosen by SelectedChannel receives GrayValue; the other two
                // values and all three tolerances keep their initial values, and an index outside
                // 0 to 2 sets nothing.
                switch (colorData.SelectedChannel)
                {
                    case 0:
                        paramColorData.V1 = colorData.GrayValue;
                        break;
                    case 1:
                        paramColorData.V2 = colorData.GrayValue;
                        break;
                    case 2:
                        paramColorData.V3 = colorData.GrayValue;
                        break;
                }

                break;
            }
            case ColorType.TripleChannel:
            {
                paramColorData.V1 = colorData.ColorValue1;
                paramColorData.V2 = colorData.ColorValue2;
                paramColorData.V3 = colorData.ColorValue3;
                paramColorData.Err1 = colorData.ErrValue1;
                paramColorData.Err2 = colorData.ErrValue2;
                paramColorData.Err3 = colorData.ErrValue3;
                break;
            }
        }

        // The caller owns the returned buffer and is responsible for disposing it.
        var bitmapData = new BitmapData(data.Width, data.Height, PixelFormatInfo.Gray_8U, true);
        Tools.getLayerFromDIB(data, bitmapData, paramColorData.V1, paramColorData.V2, paramColorData.V3,
            paramColorData.Err1, paramColorData.Err2, paramColorData.Err3, false);

        return bitmapData;
    }

    public static IBitmapData Extract(this Bitmap data, ColorExtractParam colorParam)
    {
        // The adapter lives only for this call; the returned image is the separate buffer created
        // by the other overload, so it outlives the adapter.
        using var adapter = BitmapHelper.CreateAdapter(data);
        return Extract(adapter, colorParam);
    }
}
