/*
 * Combines a separate rotation and flip choice into one RotateFlip value, and every value it
 * returns is a Rotate180 or Rotate270 member. It relies on a 180-degree turn being equal to a flip
 * on both axes. A rotation of 0 or 90 degrees becomes 180 or 270 with its flip toggled on both
 * axes. For example, no flip becomes FlipXY and FlipX becomes FlipY. Rotations of 180 and 270 keep
 * their own flip.
 */
using System;

namespace SysaLix.Imaging
{
    public static class RotateFlipHelper
    {
        public static RotateFlip GetRotateFlip(RotateType rotate, FlipType flip)
        {
            switch (rotate)
            {
                case RotateType.RotateNone:
                    // flip == 0 compares against the FlipType zero value, which each branch treats
                    // as the fourth case beside FlipX, FlipY and FlipXY. RotateNone with it gives
                    // Rotate180FlipXY, whose two half-turn equivalents cancel out.
                    if (flip == 0)
                        return RotateFlip.Rotate180FlipXY;
                    else if (flip == FlipType.FlipX)
                        return RotateFlip.Rotate180FlipY;
                    else if (flip == FlipType.FlipY)
                        return RotateFlip.Rotate180FlipX;
                    else if (flip == FlipType.FlipXY)
                        return RotateFlip.Rotate180FlipNone;
                    break;
                case RotateType.Rotate90:
                    if (flip == 0)
                        return RotateFlip.Rotate270FlipXY;
                    else if (flip == FlipType.FlipX)
                        return RotateFlip.Rotate270FlipY;
                    else if (flip == FlipType.FlipY)
                        return RotateFlip.Rotate270FlipX;
                    else if (flip == FlipType.FlipXY)
                        return RotateFlip.Rotate270FlipNone;
                    break;
                case RotateType.Rotate180:
                    if (flip == 0)
                        return RotateFlip.Rotate180FlipNone;
                    else if (flip == FlipType.FlipX)
                        return RotateFlip.Rotate180FlipX;
                    else if (flip == FlipType.FlipY)
                        return RotateFlip.Rotate180FlipY;
                    else if (flip == FlipType.FlipXY)
                        return RotateFlip.Rotate180FlipXY;
                    break;
                case RotateType.Rotate270:
                    if (flip == 0)
                        return RotateFlip.Rotate270FlipNone;
                    else if (flip == FlipType.FlipX)
                        return RotateFlip.Rotate270FlipX;
                    else if (flip == FlipType.FlipY)
                        return RotateFlip.Rotate270FlipY;
                    else if (flip == FlipType.FlipXY)
                        return RotateFlip.Rotate270FlipXY;
                    break;
            }
            // Reached when rotate is none of the four handled values, or when flip matches none of
            // its four cases; either way the exception names rotate.
            throw new ArgumentOutOfRangeException(nameof(rotate), rotate, null);
        }
    }
}
