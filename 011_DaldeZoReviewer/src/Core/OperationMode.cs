namespace DaldeZo.Reviewer.Core
{
    /// <summary>
    /// 操作模式, in the order of the view's combo box: unmarked flaws count as NG when a page is
    /// confirmed in Inspection (假点排除模式) and as OK in Confirm (真点确认模式).
    /// </summary>
    public enum OperationMode
    {
        Inspection = 0,
        Confirm = 1,
    }
}
