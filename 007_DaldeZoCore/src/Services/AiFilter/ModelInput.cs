/*
 * ML.NET input row: column 0 is read as Label and column 1 as ImageSource.
 */
using Microsoft.ML.Data;

namespace DaldeZo.Core.Services.AiFilter
{
    public class ModelInput
    {
        [ColumnName("Label"), LoadColumn(0)]
        public string Label { get; set; }

        [ColumnName("ImageSource"), LoadColumn(1)]
        public string ImageSource { get; set; }
    }
}
