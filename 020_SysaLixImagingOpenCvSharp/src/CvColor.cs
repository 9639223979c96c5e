/*
 * Runs OpenCV colour or depth conversions on wrapped images. The returning overloads wrap a new
 * Mat with ownership, so disposing the result frees it, while CvtColorTo writes into the caller's
 * image.
 */
using OpenCvSharp;

namespace SysaLix.Imaging.OpenCvSharp
{
    public static class CvColor
    {
        public static IBitmapData CvtColor(this IBitmapData src, ColorConversionCodes colorConversionCode, int channel = 0)
        {
            using var mat = src.AsMat();
            var dst = new Mat();
            Cv2.CvtColor(mat, dst, colorConversionCode, channel);
            return dst.CreateAdapter(true);
        }

        public static IBitmapData CvtColor(this IBitmapData src, MatType matType, double alpha = 1, double beta = 0)
        {
            using var mat = src.AsMat();
            var dst =new Mat();
            // Each value becomes src * alpha + beta. For example, 8-bit 255 with alpha 1/255
            // becomes 1.0 in a 32F target.
            mat.ConvertTo(dst, matType, alpha, beta);
            return dst.CreateAdapter(true);
        }

        public static void CvtColorTo(this IBitmapData src, IBitmapData dst,ColorConversionCodes colorConversionCode, int channel = 0)
        {
            using var mat = src.AsMat();
            using var dstMat= dst.AsMat();
            Cv2.CvtColor(mat, dstMat, colorConversionCode, channel);
        }
    }
}
