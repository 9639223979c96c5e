namespace DaldeZo.Common.Dto
{
    /// <summary>
    /// 缺陷分组: each <see cref="FlawType"/> belongs to one group (see <see cref="FlawTypeCategoryAttribute"/>).
    /// </summary>
    public enum FlawCategory
    {
        其他 = 0,
        开短路,
        线路,
        焊盘,
        钻孔,
        孔环,
        隔离圈,
        铜面,
        残铜,
        SMT,
    }
}
