/*
 * Wraps one sample image and lazily extracts per-color gray images from it, caching each by the
 * color's id so repeated matches against the same layer color reuse one bitmap. GetOutBox builds
 * on GetSampleGray and runs the native box search with the stored threshold. When an override
 * color is given, every request uses it instead, so all callers share a single cached image.
 * Dispose frees the cached bitmaps; the sample passed to the constructor is not disposed here.
 */
using System;
using System.Collections.Concurrent;
using SysaLix.Common;
using SysaLix.Imaging;
using SysaLix.Imaging.GDI;

namespace Utility
{
    sealed class ColorExtractContext : IDisposable
    {
        public IBitmapData SampleInput { get; }
        private int Thresh { get; }
        private CopperLayerColor? OverrideColor { get; }
        public bool UseDib { get; }
        public bool FixedColor { get; }
        public bool RemoveVerLine { get; }

        /// <summary>
        /// Keyed by CopperLayerColor.GetId(); once an id is stored, later GetSampleGray calls for
        /// that id receive the same bitmap instance.
        /// </summary>
        private readonly ConcurrentDictionary<long, BitmapData> _images = new ConcurrentDictionary<long, BitmapData>();
        public ColorExtractContext(IBitmapData sample, int thresh, CopperLayerColor? overrideColor,bool removeVerLine)
        {
            // UseDib is true only when the sample's format is BGR_8U.
            UseDib = sample.PixelFormat == PixelFormatInfo.BGR_8U;
            OverrideColor = overrideColor;
            FixedColor = overrideColor.HasValue;
            SampleInput = sample;
            Thresh = thresh;
            RemoveVerLine = removeVerLine;
        }

        public ActionResultValue<IBitmapData> GetSampleGray(CopperLayerColor copperLayerColor)
        {
            var targetColor = OverrideColor ?? copperLayerColor;//用于颜色校正的sample灰度图

            var dtSampleGray = _images.GetOrAdd(targetColor.GetId(), _ =>
            {
                var dt = new BitmapData(SampleInput.Width, SampleInput.Height, PixelFormatInfo.Gray_8U, true);

                Tools.getLayerFromDIB(
                    SampleInput.Scan0,
                    dt.Scan0,
                    dt.Width,
                    dt.Stride,
                    dt.Height,
                    targetColor.V1,
                    targetColor.V2,
                    targetColor.V3,
                    targetColor.Err1,
                    targetColor.Err2,
                    targetColor.Err3, true);
                // The optional vertical-line removal runs once per color, before the bitmap is
                // cached, so later readers see the already processed image.
                if (RemoveVerLine) Tools.RemoveVerLine(dt);
                return dt;
            });

            return ActionResultValue<IBitmapData>.CreateSuccess(dtSampleGray);
        }

        public ActionResultValue<OutBox> GetOutBox(CopperLayerColor copperLayerColor)
        {
            var colorExtractResult = GetSampleGray(copperLayerColor);
            // A failed extraction is passed on unchanged as the out box result.
            if (!colorExtractResult.Success) return new ActionResultValue<OutBox>(colorExtractResult);

            var dtSampleGray = colorExtractResult.Data;

            if (!GetOutBox(dtSampleGray, Thresh, out var tmpOutBox, out var tmpOutBoxAngle))
                return ActionResultValue<OutBox>.CreateFault(-1, "GetOutBox失败");

            return ActionResultValue<OutBox>.CreateSuccess(new OutBox { ROI = tmpOutBox, Angle = tmpOutBoxAngle });
        }


        private static bool GetOutBox(IBitmapData dtSampleGray, int thresh, out System.Drawing.Rectangle tmpOutBox, out float tmpOutBoxAngle)
        {
            var r = Tools.getOutBox(
                dtSampleGray.Scan0,
                dtSampleGray.Width,
                dtSampleGray.Stride,
                dtSampleGray.Height,
                thresh,
                out tmpOutBox,
                out tmpOutBoxAngle);
            // A box with zero or negative width or height is replaced by Rectangle.Empty, while
            // the native return value is still passed back unchanged.
            if (tmpOutBox.Width < 1 || tmpOutBox.Height < 1) tmpOutBox = System.Drawing.Rectangle.Empty;
            return r;
        }

        public void Dispose()
        {
            // ToArray takes a snapshot, so the loop does not enumerate the live dictionary while
            // disposing its values.
            foreach (var item in _images.ToArray())
            {
                item.Value?.Dispose();
            }
        }

    }
}
