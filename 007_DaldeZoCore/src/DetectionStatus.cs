namespace DaldeZo.Core
{
    /// <summary>
    /// Progress of locating a board and matching its material (see DetectionData); None is 0, the
    /// default of an unassigned field.
    /// </summary>
    public enum DetectionStatus
    {
        None,
        Waiting,
        Detecting,
        Finished,
        Error,
        Canceled,
    }
}
