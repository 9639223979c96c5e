namespace DaldeZo.Common.Dto
{
    /// <summary>
    /// VRS结果上传状态 of a reviewed board side.
    /// </summary>
    public enum VrsExportStatus
    {
        None,
        Waiting,
        Exporting,
        Finished,
        Error,
    }
}
