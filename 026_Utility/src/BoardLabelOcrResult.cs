namespace Utility
{
    /// <summary>
    /// 标签（料号区）匹配结果。A struct, so a failed match still reads as rate 0 and no text.
    /// </summary>
    public struct BoardLabelOcrResult
    {
        public float LabelMatchRate { get; set; }
        public string LabelText { get; set; }
    }
}
