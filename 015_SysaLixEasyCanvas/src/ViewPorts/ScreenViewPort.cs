/*
 * Converts between control coordinates and real content coordinates using a scale and a physical
 * offset: a control point is the real point times Scale plus the offset. ToRealPoint and
 * ToViewPoint apply that mapping in opposite directions. OriginTransform keeps a translation-only
 * matrix for the offset, rebuilt whenever the offset or the viewport size is set.
 */
using System;
using System.Drawing;
using SharpDX.Mathematics.Interop;
using SharpDX;
using Matrix3x2 = SharpDX.Matrix3x2;

namespace SysaLix.EasyCanvas.ViewPorts
{
    /// <summary>
    /// 屏幕-控件转换逻辑
    /// </summary>
    public class ScreenViewPort : IViewPort
    {
        #region Properties

        private PointF _physicalOffset;
        private SizeF _physicalSize;
        private float _scale = 1.0f;

        public SizeF ViewPortSize
        {
            get => _physicalSize;
            set
            {
                _physicalSize = value;
                UpdateOriginMatrix();
            }
        }

        public PointF PhysicalOffset
        {
            get => _physicalOffset;
            set
            {
                _physicalOffset = value;
                UpdateOriginMatrix();
            }
        }

        /// <summary>
        /// Zero or negative values throw. Changing Scale does not rebuild OriginTransform, which
        /// holds no scale.
        /// </summary>
        public float Scale
        {
            get => _scale;
            set
            {
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(Scale));
                }
                _scale = value;
            }
        }

        public Matrix3x2 OriginTransform { get; protected set; }

        #endregion

        public bool IsEmpty => ViewPortSize.Width <= 0
                                   || ViewPortSize.Height <= 0
                                   || Scale <= 0;

        /// <summary>
        /// （控件坐标）转 实际坐标
        /// </summary>
        /// <param name="ctrlPoint">控件坐标</param>
        /// <returns></returns>
        public PointF ToRealPoint(PointF ctrlPoint)
        {
            // Example: with offset (10,20) and Scale 2, control point (20,30) becomes (10,10) and
            // then (5,5); ToViewPoint maps (5,5) back to (20,30).
            var pt = ctrlPoint
                .OffsetPoint(-PhysicalOffset.X,-PhysicalOffset.Y)
                .ScalePoint(1 / Scale);
            return pt;
        }

        /// <summary>
        /// （实际坐标）转 控件坐标
        /// </summary>
        /// <param name="realPoint">实际坐标</param>
        /// <returns></returns>
        public PointF ToViewPoint(PointF realPoint)
        {
            var pt = realPoint
                .ScalePoint(Scale)
                .OffsetPoint(PhysicalOffset.X, PhysicalOffset.Y);

            return pt;
        }

        #region Update Context

        /// <summary>
        /// Only the offset enters the matrix, so a size change calls this but leaves the matrix's
        /// value the same.
        /// </summary>
        private void UpdateOriginMatrix()
        {
            OriginTransform = Matrix3x2.Translation(PhysicalOffset.X, PhysicalOffset.Y);
        }

        #endregion
    }
}
