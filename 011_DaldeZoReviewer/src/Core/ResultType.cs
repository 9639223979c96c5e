namespace DaldeZo.Reviewer.Core
{
    /// <summary>
    /// 复判结果: None until the operator or a page confirmation decides; NG is a true flaw (真点),
    /// OK a false one (假点).
    /// </summary>
    public enum ResultType
    {
        None,
        OK,
        NG,
        Ignore,
    }
}
