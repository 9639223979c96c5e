using System;

namespace DaldeZo.Common.Dto
{
    /// <summary>
    /// A struct, so when BlockResult.GridData is read you get a copy, and changes to that copy do
    /// not write back.
    /// </summary>
    [Serializable]
    public struct ImageServerBlock
    {
        public int Camera { get; set; }
        /// <summary>
        /// 分块横向位置序号
        /// </summary>
        public int Row { get; set; }
        /// <summary>
        /// 分块纵向位置序号
        /// </summary>
        public int Col { get; set; }
        /// <summary>
        /// 左上角坐标x
        /// </summary>
        public int GlobalX { get; set; }
        /// <summary>
        /// 左上角坐标y
        /// </summary>
        public int GlobalY { get; set; }
        /// <summary>
        /// 分块高度
        /// </summary>
        public int Height { get; set; }
        /// <summary>
        /// 分块宽度
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// 倾斜上升（像素）
        /// </summary>
        public int SkewLift { get; set; }

        /// <summary>
        /// 错位差（像素）
        /// </summary>
        public int BlockOffsetY { get; set; }

        /// <summary>
        /// 图像本地保存路径
        /// </summary>
        public string ImageFilePath { get; set; }

        /// <summary>
        /// Nothing in this type sets this flag.
        /// </summary>
        public bool HasContent { get; set; }

        /// <summary>
        /// 是否经过BIC镜头处理(暗图变亮的功能)
        /// </summary>
        public bool UseBic { get; set; }

        /// <summary>
        /// The id uses only the global position, for example X 100 and Y 200 give "100-200". Two
        /// blocks at the same position share an id.
        /// </summary>
        public string GetId()
        {
            return string.Format("{0}-{1}", GlobalX, GlobalY);
        }

        /// <summary>
        /// The order is row, then camera, then column, for example "3-1-7".
        /// </summary>
        public string GetNewId()
        {
            return string.Format("{0}-{1}-{2}", Row, Camera,Col);
        }
    }
}
