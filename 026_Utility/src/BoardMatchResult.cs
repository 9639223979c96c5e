using System.Drawing;

namespace Utility
{
    /// <summary>
    /// 板面匹配结果：一个资料层在样本中的外框、角度与匹配率，以及标签（料号区）的匹配与识别结果。
    /// </summary>
    public class BoardMatchResult
    {
        /// <summary>
        /// The names are copied from layerItem here, so later changes to the layer are not
        /// reflected. layerItem must not be null.
        /// </summary>
        public BoardMatchResult(LayerItem layerItem, float boardMatchRate, Rectangle outBox, float outBoxAngle)
        {
            FullName = layerItem.FullName;
            MaterialName = layerItem.Name;
            LayerName = layerItem.Layer;
            BoardMatchRate = boardMatchRate;
            OutBox = outBox;
            OutBoxAngle = outBoxAngle;
        }

        public string FullName { get; }
        public string MaterialName { get; }
        public string LayerName { get; }
        public float BoardMatchRate { get; }
        /// <summary>
        /// The outer box can be replaced later; the label fields are filled after construction.
        /// </summary>
        public Rectangle OutBox { get; set; }
        public float OutBoxAngle { get; }
        public float LabelMatchRate { get; set; }
        public string LabelText { get; set; }
        public bool OcrMatched { get; set; }
        /// <summary>
        /// 最佳两个旋转方向的板匹配率之差
        /// </summary>
        public float Rotation180Diff { get; set; }

        /// <summary>
        /// For example "0.953 | 0.871 | " followed by the full name.
        /// </summary>
        public override string ToString() => $"{BoardMatchRate:F3} | {LabelMatchRate:F3} | {FullName}";
    }
}
