/*
 * Lists the colour channels and channel mixes; ThreshParam.From casts an integer channel choice
 * straight into this enum.
 */
namespace DaldeZo.Common.Material;

public enum ColorChannel
{
    None = -1,
    B = 0,
    G = 1,
    R = 2,
    R_B = 3,
    R_G = 4,
    R_G__B = 5
}
