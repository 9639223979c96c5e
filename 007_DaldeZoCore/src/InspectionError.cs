/*
 * Error kinds for an inspection; None is zero and so the default.
 */
namespace DaldeZo.Core
{
    public enum InspectionError
    {
        None,
        Timeout,
        Cancelled,
        Exception,
    }
}
