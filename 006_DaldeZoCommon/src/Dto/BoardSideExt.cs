namespace DaldeZo.Common.Dto;

/// <summary>
/// 扩展图像板面类型
/// <para>除了正背面外，还有全部，某些情况下代表顶层或底层，指一般顶层区分正背</para>
/// 统一采用缺省值为所有的值，影响顶层的是 Front/All
/// </summary>
public enum BoardSideExt
{
    /// <summary>
    /// Empty (0) is what default(BoardSideExt) gives, so a side that is never set reads as Empty,
    /// not All.
    /// </summary>
    Empty = 0,
    /// <summary>
    /// 默认的值为所有
    /// <para>也可标识无正背面区分的PCB（特殊板件，软板或者生产工艺上的一种特殊制板工艺）</para>
    /// </summary>
    All = 1,

    /// <summary>
    /// 正面区分
    /// </summary>
    Front = 2,
    /// <summary>
    /// 背面区分
    /// </summary>
    Back = 3,

}
