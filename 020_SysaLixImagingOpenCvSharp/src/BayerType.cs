/*
 * Four Bayer pattern orders, where RG equals zero and is therefore the default value.
 */
namespace SysaLix.Imaging.OpenCvSharp
{
    public enum BayerType
    {
        RG,
        GR,
        BG,
        GB
    }
}
