/*
 * Demosaics a single-channel 8- or 16-bit Bayer mosaic into a new three-channel image of the same
 * size and depth. Source and destination are each wrapped as a Mat over their own pixel memory, so
 * OpenCV's conversion writes straight into the returned BitmapData. The conversion code is looked
 * up by name from the pattern and the interpolation option.
 */
using System;
using OpenCvSharp;

namespace SysaLix.Imaging.OpenCvSharp
{
    public static class BayerExt
    {
        public static BitmapData CvBayer2RGB(this IBitmapData bitmapData, BayerType bayerType,
            BayerOption bayerOption = BayerOption.None)
        {
            BitmapData dst;
            // The destination depth follows the source: Gray gives BGR_8U and Gray16 gives
            // BGR_16U. Any other format is rejected before anything is wrapped.
            switch ((KnownFormat)bitmapData.PixelFormat)
            {
                case KnownFormat.Gray:
                    dst = new BitmapData(bitmapData.Width, bitmapData.Height, PixelFormatInfo.BGR_8U);
                    break;
                case KnownFormat.Gray16:
                    dst = new BitmapData(bitmapData.Width, bitmapData.Height, PixelFormatInfo.BGR_16U);
                    break;
                default:
                    throw new NotSupportedException("For Gray_8U Gray16 Only");
            }

            using var src = bitmapData.AsMat();
            using var buffer = dst.AsMat();
            ColorConversionCodes conversionCodes;
            // The enum name is built as text. For example, EdgeAware turns into
            // "Bayer{bayerType}2RGB_EA". Enum.Parse throws ArgumentException if no
            // ColorConversionCodes member has that name.
            switch (bayerOption)
            {
                case BayerOption.None:
                    conversionCodes =
                        (ColorConversionCodes) Enum.Parse(typeof(ColorConversionCodes),
                            $"Bayer{bayerType}2RGB");
                    break;
                case BayerOption.UsingVariableNumberOfGradients:
                    conversionCodes = (ColorConversionCodes) Enum.Parse(typeof(ColorConversionCodes),
                        $"Bayer{bayerType}2RGB_VNG");
                    break;
                case BayerOption.EdgeAware:
                    conversionCodes = (ColorConversionCodes) Enum.Parse(typeof(ColorConversionCodes),
                        $"Bayer{bayerType}2RGB_EA");
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(bayerOption), bayerOption, null);
            }

            Cv2.CvtColor(src, buffer, conversionCodes);
            return dst;
        }
    }
}
