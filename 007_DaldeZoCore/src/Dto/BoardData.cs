/*
 * Data carried per board and per image block. BoardData pairs a board's index and id with its
 * MaterialDetection result, which holds the recognised label, names, ratio and outline. GridData2
 * describes one block of the image: the camera, column and row it came from, where it sits in
 * global pixel coordinates, its flaws and its status flags. It is filled by copying the fields of
 * an ImageServerBlock, either directly or through a BlockResult's GridData. Its rectangle helpers
 * and id are derived from those copied fields.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using SysaLix.Briterio.Vision;

using DaldeZo.Common.Dto;
using DaldeZo.Core.Inspector;

namespace DaldeZo.Core.Dto
{
    public class BoardData
    {
        public int Index { get; set; }
        /// <summary>
        /// 板件唯一Id，从工控机读取的数据
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 板件识别信息
        /// </summary>
        public MaterialDetection MaterialDetection { get; set; }
    }

    public class ExportBlockData
    {
        public ParamSet ParamSet { get; set; }
    }

    public sealed class GridData2
    {
        public int CamIndex { get; set; }
        public int ColIndex { get; set; }
        public int RowIndex { get; set; }

        /// <summary>
        /// Set once by the ImageServerBlock constructor from GlobalX, GlobalY, Width and Height. It
        /// does not follow later changes to those properties, whereas GetRect recomputes each time.
        /// </summary>
        public Rectangle GlobalRect { get; set; }

        public float RepositionMatch { get; set; }

        public bool IsRepositionMatchOK { get; set; }

        public List<FlawItem> Flaws { get; set; }

        public int GlobalX { get; set; }

        public int GlobalY { get; set; }

        public int Height { get; set; }

        public int Width { get; set; }

        public int SkewLift { get; set; }

        public int BlockOffsetY { get; set; }

        public Point BlockInCAD { get; set; }

        public bool IsNotFinished { get; set; }

        public int SuspectedFlawCount { get; set; }

        public bool HasError { get; set; }

        /// <summary>
        /// Leaves Flaws null and every number zero. Only the ImageServerBlock constructor creates
        /// the flaw list.
        /// </summary>
        public GridData2()
        {
        }

        /// <summary>
        /// Chains through the block result's GridData to another constructor, so the same field
        /// copying and GlobalRect setup apply.
        /// </summary>
        public GridData2(BlockResult blockResult) : this(blockResult.GridData)
        {
        }

        public GridData2(ImageServerBlock resultData)
        {
            this.ColIndex = resultData.Col;
            this.RowIndex = resultData.Row;
            this.CamIndex = resultData.Camera;
            this.GlobalX = resultData.GlobalX;
            this.GlobalY = resultData.GlobalY;
            this.Width = resultData.Width;
            this.Height = resultData.Height;
            this.SkewLift = resultData.SkewLift;
            this.BlockOffsetY = resultData.BlockOffsetY;

            // Must come after the copies above, since GetRect reads them. For example, GlobalX
            // 100, GlobalY 200, Width 50 and Height 40 give a rectangle ending at x 150, y 240.
            GlobalRect = GetRect();

            Flaws = new List<FlawItem>();
        }

        public Rectangle GetRect() => new Rectangle(GlobalX, GlobalY, Width, Height);
        public RectangleF GetRectF() => new RectangleF((float)GlobalX, (float)GlobalY, (float)Width, (float)Height);

        /// <summary>
        /// Orders the parts row, camera, column: RowIndex 3, CamIndex 1 and ColIndex 7 give
        /// "3-1-7".
        /// </summary>
        public string GetId() => $"{RowIndex}-{CamIndex}-{ColIndex}";
    }

    /// <summary>
    /// 板件识别信息
    /// </summary>
    public class MaterialDetection
    {
        /// <summary>
        /// 识别状态
        /// </summary>
        public MaterialDetectionStatus Status { get; set; }
        /// <summary>
        /// 材料名称
        /// </summary>
        public string MaterialName { get; set; }
        /// <summary>
        /// 材料型号
        /// </summary>
        public string MaterialId { get; set; }
        /// <summary>
        /// 层次编号
        /// </summary>
        public string LayerId { get; set; }
        /// <summary>
        /// 板件长宽比
        /// </summary>
        public BoardRation BoardRation { get; set; }
        /// <summary>
        /// 识别的板件标签区域
        /// </summary>
        public RotatedRectData LabelRoi { get; set; }
        /// <summary>
        /// 板件标签的匹配度
        /// </summary>
        public float LabelMatchRate { get; set; }
        /// <summary>
        /// 板件外边框
        /// </summary>
        public RotatedRectData Outbox { get; set; }
    }
}
