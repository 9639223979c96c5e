namespace DaldeZo.Common.Dto
{
    /// <summary>
    /// 图像板面 (the side of the board a camera set grabs)
    /// </summary>
    public enum BoardSide
    {
        /// <summary>
        /// 正面
        /// </summary>
        Front = 0,
        /// <summary>
        /// 背面
        /// </summary>
        Back = 1,
    }
}
