namespace DaldeZo.Common.Dto
{
    /// <summary>
    /// 缺陷所属对象: the object the inspector reports a flaw on (its BelongTo value).
    /// </summary>
    public enum ObjectType
    {
        Unknown = 0,
    }
}
