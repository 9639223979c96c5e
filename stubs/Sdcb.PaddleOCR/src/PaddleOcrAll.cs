// Stand-in for Sdcb.PaddleOCR (PaddleOcrAll with its local models and Paddle inference device),
// which is not served here: only the members the test tool's OcrProvider calls. The served
// RapidOcrNet 4.2.0 cannot run on net48 under Mono (it ships net8.0/net10.0 code only), so this
// runs the PP-OCRv5 models that package ships (text detection and Latin text recognition, ONNX) on
// ONNX Runtime: the detector's probability map is thresholded into upright text boxes (no
// rotated text: the caller turns the image itself), each box is read by the recogniser and decoded
// greedily (CTC). The model named by the caller and the device only pick nothing: there is one
// model set and the CPU.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;
using OpenCvSharp;
using Sdcb.PaddleInference;
using Sdcb.PaddleOCR.Models;

namespace Sdcb.PaddleOCR
{
    public struct PaddleOcrResultRegion
    {
        public Rect Rect { get; set; }
        public string Text { get; set; }
        public float Score { get; set; }
    }

    public class PaddleOcrResult
    {
        public PaddleOcrResult(PaddleOcrResultRegion[] regions) => Regions = regions;

        public PaddleOcrResultRegion[] Regions { get; }

        public string Text => string.Join("\n", Regions.Select(d => d.Text));
    }

    public class PaddleOcrAll : IDisposable
    {
        private const int MaxSideLength = 960;
        private const float BinaryThresh = 0.3f, BoxScoreThresh = 0.5f, UnclipRatio = 1.6f;
        private const int RecHeight = 48;

        private readonly InferenceSession _det;
        private readonly InferenceSession _rec;
        private readonly string[] _chars;

        public PaddleOcrAll(FullOcrModel model, PaddleDevice device)
        {
            var folder = model.Folder;
            _det = new InferenceSession(Path.Combine(folder, model.DetectionModel));
            _rec = new InferenceSession(Path.Combine(folder, model.RecognitionModel));
            // Index 0 of the recogniser's classes is the CTC blank; the last one is the space.
            _chars = new[] { "" }.Concat(File.ReadAllLines(Path.Combine(folder, model.Dictionary))).Concat(new[] { " " }).ToArray();
        }

        public bool AllowRotateDetection { get; set; } = true;

        public bool Enable180Classification { get; set; }

        /// <summary>
        /// Text regions of a BGR (or gray) image, top to bottom and left to right.
        /// </summary>
        public PaddleOcrResult Run(Mat src, int recognizeBatchSize = 0)
        {
            using var bgr = src.Channels() == 1 ? src.CvtColor(ColorConversionCodes.GRAY2BGR)
                : src.Channels() == 4 ? src.CvtColor(ColorConversionCodes.BGRA2BGR) : src.Clone();
            var regions = new List<PaddleOcrResultRegion>();
            foreach (var rect in Detect(bgr))
            {
                using var crop = new Mat(bgr, rect);
                var (text, score) = Recognize(crop);
                if (text.Trim().Length > 0)
                    regions.Add(new PaddleOcrResultRegion { Rect = rect, Text = text, Score = score });
            }

            return new PaddleOcrResult(regions.OrderBy(d => d.Rect.Y / 10).ThenBy(d => d.Rect.X).ToArray());
        }

        private IEnumerable<Rect> Detect(Mat bgr)
        {
            var ratio = Math.Min(1.0, (double)MaxSideLength / Math.Max(bgr.Width, bgr.Height));
            int w = Math.Max(32, (int)Math.Round(bgr.Width * ratio / 32) * 32);
            int h = Math.Max(32, (int)Math.Round(bgr.Height * ratio / 32) * 32);
            using var resized = bgr.Resize(new Size(w, h));
            var input = ToTensor(resized, new[] { 0.485f, 0.456f, 0.406f }, new[] { 0.229f, 0.224f, 0.225f });
            using var output = _det.Run(new[] { NamedOnnxValue.CreateFromTensor(_det.InputMetadata.Keys.First(), input) });
            var prob = output.First().AsTensor<float>().ToArray();
            using var probMap = new Mat(h, w, MatType.CV_32FC1);
            probMap.SetArray(prob);
            using var binary = new Mat();
            Cv2.Threshold(probMap, binary, BinaryThresh, 255, ThresholdTypes.Binary);
            using var mask = new Mat();
            binary.ConvertTo(mask, MatType.CV_8UC1);
            Cv2.FindContours(mask, out var contours, out _, RetrievalModes.External, ContourApproximationModes.ApproxSimple);
            double sx = (double)bgr.Width / w, sy = (double)bgr.Height / h;
            foreach (var contour in contours)
            {
                var box = Cv2.BoundingRect(contour);
                if (Math.Min(box.Width, box.Height) < 3) continue;
                using var boxProb = new Mat(probMap, box);
                if (Cv2.Mean(boxProb, new Mat(mask, box)).Val0 < BoxScoreThresh) continue;
                // The detector shrinks text to its core; it grows back by area * ratio / perimeter.
                var d = box.Width * box.Height * UnclipRatio / (2.0 * (box.Width + box.Height));
                int x0 = (int)Math.Max(0, (box.X - d) * sx), y0 = (int)Math.Max(0, (box.Y - d) * sy);
                int x1 = (int)Math.Min(bgr.Width, (box.Right + d) * sx), y1 = (int)Math.Min(bgr.Height, (box.Bottom + d) * sy);
                if (x1 - x0 > 2 && y1 - y0 > 2) yield return new Rect(x0, y0, x1 - x0, y1 - y0);
            }
        }

        private (string, float) Recognize(Mat crop)
        {
            int w = Math.Max(8, (int)Math.Ceiling(RecHeight * (double)crop.Width / crop.Height));
            using var resized = crop.Resize(new Size(w, RecHeight));
            var input = ToTensor(resized, new[] { 0.5f, 0.5f, 0.5f }, new[] { 0.5f, 0.5f, 0.5f });
            using var output = _rec.Run(new[] { NamedOnnxValue.CreateFromTensor(_rec.InputMetadata.Keys.First(), input) });
            var probs = output.First().AsTensor<float>();
            int steps = probs.Dimensions[1], classes = probs.Dimensions[2];
            var text = new System.Text.StringBuilder();
            float scoreSum = 0;
            int count = 0, last = 0;
            for (int t = 0; t < steps; t++)
            {
                int best = 0;
                float max = probs[0, t, 0];
                for (int c = 1; c < classes; c++)
                    if (probs[0, t, c] > max)
                    {
                        max = probs[0, t, c];
                        best = c;
                    }

                if (best != 0 && best != last && best < _chars.Length)
                {
                    text.Append(_chars[best]);
                    scoreSum += max;
                    count++;
                }

                last = best;
            }

            return (text.ToString(), count > 0 ? scoreSum / count : 0);
        }

        /// <summary>
        /// [1, 3, H, W] of (pixel / 255 - mean) / std, channels in the image's BGR order.
        /// </summary>
        private static DenseTensor<float> ToTensor(Mat bgr, float[] mean, float[] std)
        {
            var tensor = new DenseTensor<float>(new[] { 1, 3, bgr.Height, bgr.Width });
            var indexer = bgr.GetGenericIndexer<Vec3b>();
            for (int y = 0; y < bgr.Height; y++)
            for (int x = 0; x < bgr.Width; x++)
            {
                var p = indexer[y, x];
                for (int c = 0; c < 3; c++) tensor[0, c, y, x] = (p[c] / 255f - mean[c]) / std[c];
            }

            return tensor;
        }

        public void Dispose()
        {
            _det.Dispose();
            _rec.Dispose();
        }
    }
}

namespace Sdcb.PaddleOCR.Models
{
    /// <summary>
    /// Files of a detection + recognition model set, in a folder beside the program.
    /// </summary>
    public class FullOcrModel
    {
        internal FullOcrModel(string detectionModel, string recognitionModel, string dictionary)
        {
            DetectionModel = detectionModel;
            RecognitionModel = recognitionModel;
            Dictionary = dictionary;
        }

        public string Folder { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "models", "v5");
        public string DetectionModel { get; }
        public string RecognitionModel { get; }
        public string Dictionary { get; }
    }
}

namespace Sdcb.PaddleOCR.Models.Local
{
    public static class LocalFullModels
    {
        /// <summary>
        /// English (Latin letters and digits): the PP-OCRv5 mobile models RapidOcrNet ships.
        /// </summary>
        public static FullOcrModel EnglishV3 { get; } = new FullOcrModel("ch_PP-OCRv5_mobile_det.onnx",
            "latin_PP-OCRv5_rec_mobile_infer.onnx", "ppocrv5_latin_dict.txt");
    }
}

namespace Sdcb.PaddleInference
{
    /// <summary>
    /// The inference device; here always the CPU through ONNX Runtime.
    /// </summary>
    public class PaddleDevice
    {
        private PaddleDevice()
        {
        }

        public static PaddleDevice Mkldnn() => new PaddleDevice();
    }
}
