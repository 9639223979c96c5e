/*
 * Named irregular shape holding arrays of point arrays plus a nine-element float matrix, with no
 * behavior of its own.
 */
using System.Drawing;

namespace DaldeZo.Common.Material
{
    /// <summary>
    /// 非规则图形，拷贝自ItemMapping
    /// 是Points坐标图形的一种4*4矩阵映射
    /// </summary>
    public class IrregularFigureItem
    {
        public string Name { get; set; }
        public PointF[][] Points { get; set; }

        public float[] Matrix9F { get; set; }
    }
}
