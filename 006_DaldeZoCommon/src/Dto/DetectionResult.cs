using System.Drawing;

namespace DaldeZo.Common.Dto
{
    /// <summary>
    /// A summary of one result, giving the names together with both outbox sizes.
    /// </summary>
    public class DetectionResult
    {
        /// <summary>
        /// 料号名
        /// </summary>
        public string MaterialName { get; set; }

        /// <summary>
        /// 层名
        /// </summary>
        public string LayerName { get; set; }

        /// <summary>
        /// AOI外包框角度
        /// </summary>
        public float OutboxAngle { get; set; }

        /// <summary>
        /// AOI外包框缩略图
        /// </summary>
        public Rectangle ThumbnailOutbox { get; set; }

        /// <summary>
        /// AOI外包框
        /// </summary>
        public Rectangle FullOutbox { get; set; }
    }
}
