using System.Collections.Generic;

namespace DaldeZo.Core.Score.Models.Abstract
{
    /// <summary>
    /// Description of one YOLO model: its input size and depth, grid strides, anchors and output
    /// shapes, the thresholds, the names of its outputs and its class labels. A model type derives
    /// from this and sets each value; YoloScorer makes one with the parameterless constructor.
    /// </summary>
    public abstract class YoloModel
    {
        public abstract int Width { get; set; }
        public abstract int Height { get; set; }
        public abstract int Depth { get; set; }
        public abstract int Dimensions { get; set; }
        public abstract int[] Strides { get; set; }
        public abstract int[][][] Anchors { get; set; }
        public abstract int[] Shapes { get; set; }
        public abstract float Confidence { get; set; }
        public abstract float MulConfidence { get; set; }
        public abstract float Overlap { get; set; }
        public abstract string[] Outputs { get; set; }
        public abstract Dictionary<int, string> Labels { get; set; }
        public abstract bool UseDetect { get; set; }
    }
}
