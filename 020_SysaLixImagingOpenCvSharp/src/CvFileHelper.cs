/*
 * Reads image files into owning MatAdapters and writes Mats, adapters, wrapped images or general
 * bitmap sources to files through OpenCV. Each writer first asks OpenCV whether an encoder exists
 * for the file name's extension and throws ImageException otherwise. An unknown extension
 * therefore fails before any conversion or copy.
 */
using System;
using SysaLix.Imaging.Exceptions;
using OpenCvSharp;

namespace SysaLix.Imaging.OpenCvSharp
{
    public static class CvFileHelper
    {
        [Obsolete("Use CvImRead Instead")]
        public static MatAdapter CvLoadImageFile(string filePath)
            => new MatAdapter(Cv2.ImRead(filePath, ImreadModes.Unchanged), true);

        /// <summary>
        /// The adapter owns the loaded Mat, so disposing it releases the pixels. Unchanged keeps
        /// the file's own channel count and depth, such as alpha or 16-bit samples.
        /// </summary>
        public static MatAdapter CvImRead(string filePath, ImreadModes imReadMode = ImreadModes.Unchanged)
            => new MatAdapter(Cv2.ImRead(filePath, imReadMode), true);

        public static void CvImWrite(this MatAdapter mat, string fileName, params ImageEncodingParam[] prms)
        {
            if (!Cv2.HaveImageWriter(fileName))
            {
                throw new ImageException("file extension is not supported");
            }

            Cv2.ImWrite(fileName, mat.Source, prms);
        }

        public static void CvImWrite(this Mat mat, string fileName, params ImageEncodingParam[] prms)
        {
            if (!Cv2.HaveImageWriter(fileName))
            {
                throw new ImageException("file extension is not supported");
            }

            Cv2.ImWrite(fileName, mat, prms);
        }

        public static void CvImWrite(this IBitmapData image, string fileName, params ImageEncodingParam[] prms)
        {
            if (!Cv2.HaveImageWriter(fileName))
            {
                throw new ImageException("file extension is not supported");
            }

            // The image's pixels are wrapped, not copied, for the write.
            using var mat= image.AsMat() ;
            Cv2.ImWrite(fileName, mat, prms);
        }

        public static void CvImWrite(this IBitmapSource image, string fileName, params ImageEncodingParam[] prms)
        {
            if (!Cv2.HaveImageWriter(fileName))
            {
                throw new ImageException("file extension is not supported");
            }

            // A general source is copied into a new Mat, which is disposed after writing.
            using var mat = image.ToMat();
            Cv2.ImWrite(fileName, mat, prms);
        }
    }
}
