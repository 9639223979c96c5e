/*
 * Encodes images into a stream in a format chosen by file extension, with one shared instance per
 * format. The stored extension is passed to OpenCV's encoder to pick the codec.
 */
using System.IO;

namespace SysaLix.Imaging.OpenCvSharp
{
    public class CvFileEncoder : IEncoder
    {
        private readonly string _fileExt;

        /// <summary>
        /// The constructor is private, so only the four static encoders exist.
        /// </summary>
        private CvFileEncoder(string fileExt)
        {
            _fileExt = fileExt;
        }

        public static IEncoder Bmp { get; } = new CvFileEncoder(".bmp");

        public static IEncoder Jpeg { get; } = new CvFileEncoder(".jpg");

        public static IEncoder Png { get; } = new CvFileEncoder(".png");

        public static IEncoder Tiff { get; } = new CvFileEncoder(".tiff");

        public void Encode(IBitmapSource source, Stream outputStream)
        {
            switch (source)
            {
                // Images with directly addressable pixels are wrapped without copying. Any other
                // source is first copied into a new Mat.
                case IBitmapData bitmapData:
                {
                    using var mat = bitmapData.AsMat();
                    mat.WriteToStream(outputStream, _fileExt);
                    break;
                }
                default:
                {
                    using var mat = MatHelper.ToMat(source);
                    mat.WriteToStream(outputStream, _fileExt);
                    break;
                }
            }
        }

        public bool IsPixelFormatSupported(PixelFormatInfo formatInfo) => formatInfo.GetMatType() != 7;
    }
}
