/*
 * Three named variants, where None equals zero and is therefore the default value.
 */
namespace SysaLix.Imaging.OpenCvSharp
{
    public enum BayerOption
    {
        None,
        UsingVariableNumberOfGradients,
        EdgeAware
    }
}
