/*
 * Maps 8-bit gray pixels to BGRA colors by using the gray value as an index into a lookup table.
 * The default table is an opaque gray ramp, so each value maps to itself.
 */
using SysaLix.Imaging;
using SysaLix.Imaging.PixelMapper;
using System;

namespace DaldeZo.Core
{
    public class LutMapper : MapperBase<Gray_8U>
    {
        public BGRA_8U[] LutTable { get; }

        public LutMapper()
        {
            LutTable = new BGRA_8U[256];
            for (var i = 0; i < LutTable.Length; ++i)
            {
                LutTable[i] = new BGRA_8U((byte)i, (byte)i, (byte)i, 255);
            }
        }

        public LutMapper(BGRA_8U[] tableGray8U)
        {
            // Tables shorter than 256 entries are rejected so that every gray value has an entry.
            // The array is kept by reference, so later edits to it change the mapping.
            if (tableGray8U.Length < 256)
            {
                throw new ArgumentException("Lut Table size < 256");
            }

            LutTable = tableGray8U;
        }

        public bool Inverse { get; set; }

        public override void MapperColor(ref Gray_8U input, ref BGRA_8U output)
        {
            output = LutTable[input.Gray];
        }
    }
}
