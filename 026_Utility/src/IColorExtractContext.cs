/*
 * Declares a disposable context with a sample bitmap, a default ColorExtract and a RemoveVerLine
 * flag, which produces gray images or an OutBox for an optional ColorExtract inside wrapped
 * results.
 */
using System;
using SysaLix.Common;
using SysaLix.Imaging;
using OpenCvSharp;

namespace Utility
{
    internal interface IColorExtractContext : IDisposable
    {
        bool RemoveVerLine { get; }

        ColorExtract DefaultColor { get; }

        IBitmapData SampleInput { get; }

        ActionResultValue<IBitmapData> GetSampleGray(ColorExtract? layerItemColor);

        /// <summary>
        /// This overload returns the gray bitmap as a BitmapData out parameter instead of inside
        /// the result.
        /// </summary>
        ActionResultValue GetSampleGray(ColorExtract? layerItemColor, out BitmapData sampleGray);

        ActionResultValue<OutBox> GetOutBox(ColorExtract? layerItemColor);
    }
}
