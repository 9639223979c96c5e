namespace DaldeZo.Core.Dto
{
    /// <summary>
    /// 板件长宽比: the board's measured length and width, and length over width (0 without a width).
    /// </summary>
    public struct BoardRation
    {
        public float Length { get; set; }
        public float Width { get; set; }
        public float Ratio => Width == 0 ? 0 : Length / Width;
    }
}
