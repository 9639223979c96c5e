/*
 * ML.NET prediction row: the PredictedLabel column maps to Prediction, with a per-class Score
 * array.
 */
using Microsoft.ML.Data;

namespace DaldeZo.Core.Services.AiFilter
{
    public class ModelOutput
    {
        [ColumnName("PredictedLabel")]
        public string Prediction { get; set; }

        public float[] Score { get; set; }
    }
}
