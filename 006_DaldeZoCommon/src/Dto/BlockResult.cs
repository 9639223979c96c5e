using System.Collections.Generic;
using System.Drawing;

namespace DaldeZo.Common.Dto
{
    /// <summary>
    /// 分块识别结果
    /// </summary>
    public class BlockResult
    {
        /// <summary>
        /// A BlockResult made this way has a null FlawList, while the other constructor sets it to
        /// an empty list.
        /// </summary>
        public BlockResult() { }
        /// <summary>
        /// ImageServerBlock is a struct, so the block data is copied into this object.
        /// </summary>
        public BlockResult(ImageServerBlock gridData)
        {
            this.GridData = gridData;
            this.FlawList = new List<FlawItem>();
        }

        /// <summary>
        /// 网格化数据
        /// </summary>
        public ImageServerBlock GridData { get; set; }
        /// <summary>
        /// 重定位匹配度
        /// </summary>
        public float RepositionMatch { get; set; }

        /// <summary>
        /// 在CAD中的区域
        /// </summary>
        public Point BlockInCAD { get; set; }
        /// <summary>
        /// 疑似缺陷列表
        /// </summary>
        public List<FlawItem> FlawList { get; set; }
        /// <summary>
        /// 被忽略的疑似缺陷数
        /// </summary>
        public int SuspectedFlawCount { get; set; }

        /// <summary>
        /// The id is "GlobalX-GlobalY", made from the grid block's position.
        /// </summary>
        public string GetId()
        {
            return GridData.GetId();
        }

        /// <summary>
        /// The id is "Row-Camera-Col" of the grid block.
        /// </summary>
        public string GetNewId()
        {
            return GridData.GetNewId();
        }

        /// <summary>
        /// 标记 是否出错过
        /// </summary>
        public bool HasError { get; set; }

        /// <summary>
        /// 出错信息
        /// </summary>
        public string ErrorMessage { get; set; }
    }
}
