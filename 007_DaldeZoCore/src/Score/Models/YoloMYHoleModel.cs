/*
 * Supplies default parameter values for a YoloModel. Of these, YoloScorer reads only Outputs and
 * Labels: Outputs[0] names the tensor it takes results from, and Labels is overwritten with the
 * class names stored in the ONNX file.
 */
using DaldeZo.Core.Score.Models.Abstract;
using System.Collections.Generic;

namespace DaldeZo.Core.Score.Models
{
    public class YoloMYHoleModel : YoloModel
    {
        /// <summary>
        /// YoloScorer takes its input width, height and channels from the model file's "images"
        /// input, not from these values.
        /// </summary>
        public override int Width { get; set; } = 64;
        public override int Height { get; set; } = 64;
        public override int Depth { get; set; } = 3;
        public override int Dimensions { get; set; } = 6;
        public override int[] Strides { get; set; } = new int[] { 8, 16, 32 };
        public override int[][][] Anchors { get; set; } = new[]
        {
            new[] {
                new []{ 10, 13 } , new [] { 16, 30 } , new[]{ 33, 23 },
            },
            new[] {
                new []{ 30, 61 } , new [] { 62, 45 } , new[]{ 59, 119 },
            },
            new[] {
                new []{ 116, 90 } , new [] { 156, 198 } , new[]{ 373, 326 },
            }
        };
        public override int[] Shapes { get; set; } = new int[] { 80, 40, 20 };

        /// <summary>
        /// 置信度
        /// </summary>
        public override float Confidence { get; set; } = 0.2f;
        public override float MulConfidence { get; set; } = 0.25f;
        /// <summary>
        /// 重叠度:控制重叠区块吞噬
        /// </summary>
        public override float Overlap { get; set; } = 0.45f;
        /// <summary>
        /// Predict reads the session output whose name equals the first entry.
        /// </summary>
        public override string[] Outputs { get; set; } = new string[] { "output" };
        /// <summary>
        /// Left empty here; YoloScorer replaces it with the model's names metadata.
        /// </summary>
        public override Dictionary<int, string> Labels { get; set; } = new Dictionary<int, string>();
        public override bool UseDetect { get; set; } = true;
    }
}
