/*
 * Label kinds; Generic is the only value and so the default.
 */
namespace DaldeZo.Core.Score
{
    public enum YoloLabelKind
    {
        /// <summary>没有特殊要求</summary>
        Generic
    }
}
