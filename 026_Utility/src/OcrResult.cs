/*
 * Immutable OCR result that carries the recognised text and its confidence for IOcrResult.
 */
using SysaLix.Common;
using SysaLix.Imaging.GDI;

namespace Utility
{
    public class OcrResult : IOcrResult
    {
        public OcrResult(string text, float confidence)
        {
            Text = text;
            Confidence = confidence;
        }

        public float Confidence { get; }

        public string Text { get; }
    }
}
