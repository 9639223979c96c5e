namespace Utility
{
    /// <summary>
    /// OCR 結果。
    /// </summary>
    public interface IOcrResult
    {
        /// <summary>
        /// Confidence score the recognition reports for Text.
        /// </summary>
        float Confidence { get; }

        string Text { get; }
    }
}
