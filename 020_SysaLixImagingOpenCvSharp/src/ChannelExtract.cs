/*
 * Copies one channel of a multi-channel image into a single-channel image, which is either newly
 * allocated or supplied by the caller. Both images are wrapped as Mats over their own pixels, so
 * Cv2.ExtractChannel writes into the destination's memory.
 */
using OpenCvSharp;

namespace SysaLix.Imaging.OpenCvSharp
{
    public static class ChannelExtract
    {
        public static BitmapData CvExtractChannel(this IBitmapData bitmapData, int ch)
        {
            var channelFormat = bitmapData.PixelFormat.GetChannelFormat();
            // Unspecified means the source format has no single-channel counterpart, so nothing is
            // allocated.
            if (channelFormat == KnownFormat.Unspecified)
                throw new System.NotSupportedException("f");
            var dst = new BitmapData(bitmapData.Width, bitmapData.Height, channelFormat);
            // The new image is owned here until it is returned, so it is disposed if wrapping or
            // extraction fails before the exception goes on.
            try
            {
                using (var sMat = bitmapData.AsMat())
                using (var dMat = dst.AsMat())
                {
                    Cv2.ExtractChannel(sMat, dMat, ch);
                    return dst;
                }
            }
            catch
            {
                dst.Dispose();
                throw;
            }
        }

        public static void CvExtractChannelTo(this IBitmapData bitmapData, IBitmapData dst, int ch)
        {
            var channelFormat = bitmapData.PixelFormat.GetChannelFormat();
            if (channelFormat == KnownFormat.Unspecified)
                throw new System.NotSupportedException(channelFormat.ToString());
            if (dst.PixelFormat.Channels != 1)
                throw new System.ArgumentException("图像格式不一致", nameof(dst));
            // The destination's pixel size must equal one source channel. For example, a 3-byte,
            // 3-channel source needs a 1-byte destination (3 / 3 = 1).
            if (dst.PixelFormat.BytesPerPixel != bitmapData.PixelFormat.BytesPerPixel / bitmapData.PixelFormat.Channels)
                throw new System.ArgumentException("图像格式不一致", nameof(dst));
            using var sMat = bitmapData.AsMat();
            using var dMat = dst.AsMat();
            Cv2.ExtractChannel(sMat, dMat, ch);
        }
    }
}
