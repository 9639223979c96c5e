/*
 * Loads an ONNX classification model and classifies single images with it. The constructor reads
 * the file, opens an InferenceSession, requires an input named "images" and a "names" metadata
 * entry, takes the input's channel count, height and width from that input, and writes the parsed
 * names into the model's Labels. Predict turns the image into a 1×3×H×W float tensor, runs the
 * session, applies softmax to the output named by Outputs[0], and returns the top class. Dispose
 * releases the session.
 */
using DaldeZo.Core.Score.Models.Abstract;
using SysaLix.Imaging;
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace DaldeZo.Core.Score
{
    public class YoloScorer<T> : IDisposable
        where T : YoloModel
    {
        private readonly T _model;

        private readonly InferenceSession _inferenceSession;

        public int ImageWidth { get; }
        public int ImageHeight { get; }
        public int Channels { get; }

        private struct Label
        {
            public int Index { get; set; }

            public string Name { get; set; }
        }

        /// <summary>
        /// Rejects images whose size or channel count differs from the model input. It then scales
        /// each byte to 0..1 (255 gives 1.0, 51 gives 0.2) and writes R, G and B into planes 0, 1
        /// and 2, reversing the BGR order in which the pixels are read.
        /// </summary>
        private Tensor<float> ImageToTensor(IBitmapData bitmapData)
        {
            if (ImageWidth != bitmapData.Width || ImageHeight != bitmapData.Height)
            {
                throw new ArgumentException($"输入图像宽高（{bitmapData.Width},{bitmapData.Height}）与模型（{ImageWidth},{ImageHeight}）不一致", nameof(bitmapData));
            }
            if (Channels != bitmapData.PixelFormat.Channels)
            {
                throw new ArgumentException($"输入图像通道数（{bitmapData.PixelFormat.Channels}）与模型（{Channels}）不一致", nameof(bitmapData));
            }
            // Axis order is batch, channel, height, width; three channel planes are always
            // written.
            var tensor = new DenseTensor<float>(new[] { 1, 3, ImageHeight, ImageWidth });
            for (int y = 0; y < bitmapData.Height; y++)
            {
                var row = bitmapData.GetLine<BGR_8U>(y);
                for (int x = 0; x < bitmapData.Width; x++)
                {
                    tensor[0, 0, y, x] = row[x].R / 255f;
                    tensor[0, 1, y, x] = row[x].G / 255f;
                    tensor[0, 2, y, x] = row[x].B / 255f;
                }
            }
            return tensor;
        }


        public YoloPrediction Predict(IBitmapData image)
        {
            var tensor = ImageToTensor(image);

            var container = new List<NamedOnnxValue>
            {
               NamedOnnxValue.CreateFromTensor("images", tensor)
            };

            var results = _inferenceSession.Run(container);

            DenseTensor<float> prob = null;

            // When several outputs share the name, the last one wins.
            foreach (var item in results)
            {
                if (item.Name == _model.Outputs[0])
                    prob = item.Value as DenseTensor<float>;
            }

            // Softmax

            var exp = prob.Max();
            // Indexing [0, i] treats the output as shape [1, classes]. Subtracting the maximum
            // keeps every exponent at most 1: outputs [2, 1, 0] become [1, 0.368, 0.135], sum
            // 1.503, giving [0.665, 0.245, 0.090].
            var esum = 0.0f;
            for (int i = 0; i < prob.Length; i++)
            {
                prob[0, i] = (float)Math.Exp(prob[0, i] - exp);
                esum += prob[0, i];
            }
            for (int i = 0; i < prob.Length; i++)
            {
                prob[0, i] = prob[0, i] / esum;
            }
            // Scores are copied into a list before results is disposed, and prob is not read after
            // that.
            var scores = prob.ToList();
            results.Dispose();

            var maxScore = float.MinValue;
            var maxScoreIndex = 0;
            // Strict greater-than keeps the first index on ties; the Labels lookup throws
            // KeyNotFoundException when the names map lacks that index.
            for (int i = 0; i < scores.Count; i++)
            {
                if (scores[i] > maxScore)
                {
                    maxScore = scores[i];
                    maxScoreIndex = i;
                }
            }
            return new YoloPrediction(maxScoreIndex, _model.Labels[maxScoreIndex], maxScore);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="YoloScorer{T}"/> class.
        /// </summary>
        /// <param name="onnxFile">Model to load.</param>
        /// <param name="opts">Optional session options.</param>
        public YoloScorer(string onnxFile,
            SessionOptions opts = null)
        {
            // Requires T to have a public parameterless constructor.
            _model = Activator.CreateInstance<T>();

            var onnxBytes = File.ReadAllBytes(onnxFile);

            _inferenceSession = new InferenceSession(
             onnxBytes,
             opts ?? new SessionOptions());

            var inputsMetadata = _inferenceSession.InputMetadata;
            if (!inputsMetadata.ContainsKey("images"))
            {
                throw new ArgumentException("模型不包含images输入参数", nameof(onnxFile));
            }
            var modelMetadata = _inferenceSession.ModelMetadata;
            if (!modelMetadata.CustomMetadataMap.ContainsKey("names"))
            {
                throw new ArgumentException("模型不包含names自定义meta数据", nameof(onnxFile));
            }
            // Input dimensions are read as [batch, channels, height, width].
            Channels = inputsMetadata["images"].Dimensions[1];
            ImageWidth = inputsMetadata["images"].Dimensions[3];
            ImageHeight = inputsMetadata["images"].Dimensions[2];
            // The metadata is a JSON object with integer keys mapped to class names, such as
            // {"0":"a","1":"b"}.
            var names = JsonConvert.DeserializeObject<Dictionary<int, string>>(modelMetadata.CustomMetadataMap["names"]);
            _model.Labels = names;
        }

        public void Dispose()
        {
            _inferenceSession?.Dispose();
        }
    }
}
