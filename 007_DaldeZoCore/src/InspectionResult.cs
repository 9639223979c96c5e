namespace DaldeZo.Core
{
    /// <summary>
    /// 检测结果: OK when no flaw is left, NG otherwise; None until the inspection has finished.
    /// </summary>
    public enum InspectionResult
    {
        None,
        OK,
        NG,
    }
}
