/*
 * Reads text from an image with a PaddleOCR English engine, trying the image in four orientations.
 * The engine is built on the first Detect call and kept for later calls. Detect runs it on the
 * image as given and after each further quarter turn, keeps the pass with the highest average
 * region score, and returns that pass's joined text and score. A thrown error, or no pass with a
 * usable score, comes back as a fault result.
 */
using SysaLix.Common;
using SysaLix.Imaging;
using SysaLix.Imaging.GDI;
using Sdcb.PaddleOCR;
using Sdcb.PaddleOCR.Models;
using Sdcb.PaddleOCR.Models.Local;
using Sdcb.PaddleInference;
using System;
using System.Drawing;
using System.Linq;
using Utility;
using SysaLix.Imaging.OpenCvSharp;

namespace TestTool
{
    class OcrProvider : IOcrProvider
    {
        public static OcrProvider Instance { get; } = new();
        PaddleOcrAll _engine;
        public ActionResultValue<IOcrResult> Detect(IBitmapData image)
        {
            try
            {
                if (_engine == null)
                    _engine = new PaddleOcrAll(LocalFullModels.EnglishV3, PaddleDevice.Mkldnn())
                    { AllowRotateDetection = false, Enable180Classification = false };
                using var bitmap = image.AsBitmap();
                float maxScore = 0;
                int maxIndex = -1;
                PaddleOcrResult[] pds = new PaddleOcrResult[4];
                for (int j = 0; j < 4; j++)
                {
                    // Each pass after the first turns the same bitmap another 90 degrees, so pass
                    // j sees the image turned j times 90 degrees.
                    if (j > 0)
                        bitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);
                    using var adp = bitmap.CreateAdapter();
                    using var mat = adp.AsMat();
                    pds[j] = _engine.Run(mat, 0);
                    if (pds[j].Regions.Length < 1)
                        continue;
                    var averageScore = pds[j].Regions.Average(dd => dd.Score);
                    // Only a strictly higher average wins, so ties keep the earlier pass; averages
                    // 0.6, 0.9, 0.9, 0.5 pick pass 1.
                    if (averageScore > maxScore)
                    {
                        maxScore = averageScore;
                        maxIndex = j;
                    }
                    else
                        continue;
                }
                // Stays -1 when no pass found a region or no average rose above 0.
                if (maxIndex < 0)
                    return ActionResultValue<IOcrResult>.CreateFault(-1, "识别失败");
                // The text joins the regions from the best pass, and the score is taken
                // from the same pass.
                return new ActionResultValue<IOcrResult>(new OcrResult(string.Join(" ", pds[maxIndex].Regions.Select(d => d.Text)), pds[maxIndex].Regions.Select(d => d.Score).Average()));
            }
            catch (Exception e)
            {
                return ActionResultValue<IOcrResult>.CreateFault(-1, e.Message, e);
            }
        }
    }
}
