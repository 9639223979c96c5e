/*
 * Serialises images to bytes. The two EncodeBmp overloads produce BMP file bytes through pooled
 * memory streams, and EncodeDzImgFile writes a 24-byte header followed by a run-length encoding of
 * an 8-bit image in which only zero versus non-zero matters. Runs are 16-bit counts that alternate
 * between zero and non-zero pixels, start with a zero run and carry on across row ends.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using SysaLix.Imaging;
using SysaLix.Imaging.GDI;
using Microsoft.IO;

namespace DaldeZo.Core;

public static class ImageEncoder
{
    /// <summary>
    /// One shared manager reuses buffers across calls; ToArray copies the result out before the
    /// pooled stream is disposed and returned.
    /// </summary>
    private static readonly RecyclableMemoryStreamManager MemoryStreamMgr = new();

    public static byte[] EncodeBmp(this IBitmapData bitmapData)
    {
        using var bin = MemoryStreamMgr.GetStream();
        // The Bitmap from AsBitmap is disposed once it has been saved.
        using var bitmap = bitmapData.AsBitmap();
        bitmap.Save(bin, ImageFormat.Bmp);
        return bin.ToArray();
    }

    public static byte[] EncodeBmp(this Bitmap bmp)
    {
        using var bin = MemoryStreamMgr.GetStream();
        bmp.Save(bin, ImageFormat.Bmp);
        return bin.ToArray();
    }

    /// <summary>
    /// Disposing the BinaryWriter also closes output. Each row is read as bytes, so one byte per
    /// pixel is expected; for example a row 0,0,5,5,5,0 adds counts 2 and 3 and leaves a zero run
    /// of 1 open.
    /// </summary>
    public static void EncodeDzImgFile(this IBitmapData bitmapData, Stream output, PointF orgPoint, float precision)
    {
        // Header
        // int:        0-3     version 固定 2020
        // float:      4-7     原点X:
        // float:      8-11    原点Y:
        // int:        12-15   x:
        // int:        16-19   y:
        // float:      20-23   Precision:
        // = 24 Bytes
        using var bw = new BinaryWriter(output, Encoding.ASCII);
        bw.Write(2020);
        bw.Write(orgPoint.X);
        bw.Write(orgPoint.Y);
        bw.Write(bitmapData.Width);
        bw.Write(bitmapData.Height);
        bw.Write(precision);
        // Counting starts in a zero run, so an image whose first pixel is non-zero begins with a
        // written count of 0.
        short currIndex = 0;
        bool nonZeroRun = false;
        for (int y = 0; y < bitmapData.Height; y++)
        {
            var span = bitmapData.GetLine<byte>(y);
            for (int x = 0; x < span.Length; x++)
            {
                // 32767 is the largest short, so currIndex never overflows; the full count is
                // written and counting restarts from 0 in the same run kind, e.g. 40000 zeros in a
                // row come out as 32767 then 7233.
                if (currIndex == 32767)
                {
                    bw.Write(currIndex);
                    currIndex = 0;
                }

                var v = span[x];

                // Zero and non-zero runs alternate; a change of pixel kind closes the current run.
                if ((v > 0) == nonZeroRun)
                {
                    currIndex++;
                }
                else
                {
                    bw.Write(currIndex);
                    currIndex = 1;
                    nonZeroRun = v > 0;
                }
            }
        }

        // The final run in progress is written after the loop ends.
        bw.Write(currIndex);
    }
}
