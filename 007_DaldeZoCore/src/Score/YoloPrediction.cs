/*
 * One classification result: the index of the top class, its label, and its softmax probability.
 */
using System;

namespace DaldeZo.Core.Score
{
    public struct YoloPrediction
    {
        public int Index { get; }

        public string Label { get; }
        /// <summary>
        /// The confidence value.
        /// </summary>
        public float Score { get; }

        /// <summary>
        /// The confidence argument is stored as Score.
        /// </summary>
        public YoloPrediction(int index, string label, float confidence)
        {
            Index = index;
            Label = label;
            Score = confidence;
        }
    }
}
