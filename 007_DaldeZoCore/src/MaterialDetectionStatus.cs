/*
 * Material detection states; None is zero and so the default.
 */
namespace DaldeZo.Core
{
    public enum MaterialDetectionStatus
    {
        None,
        Detection,
        Recognized,
        Unrecognized,
    }
}
