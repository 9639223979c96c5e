/*
 * Converts single pixels between fourteen formats: gray values stored as 8-bit unsigned and
 * signed, 16-bit unsigned and signed, 32-bit signed and 32-bit float, and 8-bit or 16-bit color in
 * RGB, BGR, ARGB and BGRA layouts. Each public Convert overload reads the source pixel by ref and
 * writes the destination's fields in place. Numeric changes go through private Cvt_ helpers, which
 * rescale one channel linearly so the source type's full range covers the destination type's full
 * range, with the final cast truncating any fraction. Color-to-gray overloads rescale R, G and B
 * first, then take a weighted sum with 0.299, 0.587 and 0.114. Gray-to-color overloads copy one
 * value into all three channels. Alpha is rescaled when both sides have it, set to the destination
 * maximum when only the destination has it, and dropped otherwise.
 */
using System;
using System.Runtime.CompilerServices;

namespace SysaLix.Imaging.Converters
{
    /// <summary>
    /// The interface list pairs each of the fourteen formats with each of the other thirteen, for
    /// 182 source and target pairs, and never pairs a format with itself. A caller holding two
    /// pixels of the same format therefore finds no overload here. Every overload writes every
    /// field its destination type shows in these bodies, so no value left over from an earlier use
    /// of the destination survives a call.
    /// </summary>
    public class DefaultPixelConverter :
        IPixelConverter<Gray_8U, Gray_8S>, IPixelConverter<Gray_8U, Gray_16U>, IPixelConverter<Gray_8U, Gray_16S>, IPixelConverter<Gray_8U, Gray_32S>, IPixelConverter<Gray_8U, Gray_32F>, IPixelConverter<Gray_8U, RGB_8U>, IPixelConverter<Gray_8U, RGB_16U>, IPixelConverter<Gray_8U, BGR_8U>, IPixelConverter<Gray_8U, BGR_16U>, IPixelConverter<Gray_8U, ARGB_8U>, IPixelConverter<Gray_8U, ARGB_16U>, IPixelConverter<Gray_8U, BGRA_8U>, IPixelConverter<Gray_8U, BGRA_16U>,
        IPixelConverter<Gray_8S, Gray_8U>, IPixelConverter<Gray_8S, Gray_16U>, IPixelConverter<Gray_8S, Gray_16S>, IPixelConverter<Gray_8S, Gray_32S>, IPixelConverter<Gray_8S, Gray_32F>, IPixelConverter<Gray_8S, RGB_8U>, IPixelConverter<Gray_8S, RGB_16U>, IPixelConverter<Gray_8S, BGR_8U>, IPixelConverter<Gray_8S, BGR_16U>, IPixelConverter<Gray_8S, ARGB_8U>, IPixelConverter<Gray_8S, ARGB_16U>, IPixelConverter<Gray_8S, BGRA_8U>, IPixelConverter<Gray_8S, BGRA_16U>,
        IPixelConverter<Gray_16U, Gray_8U>, IPixelConverter<Gray_16U, Gray_8S>, IPixelConverter<Gray_16U, Gray_16S>, IPixelConverter<Gray_16U, Gray_32S>, IPixelConverter<Gray_16U, Gray_32F>, IPixelConverter<Gray_16U, RGB_8U>, IPixelConverter<Gray_16U, RGB_16U>, IPixelConverter<Gray_16U, BGR_8U>, IPixelConverter<Gray_16U, BGR_16U>, IPixelConverter<Gray_16U, ARGB_8U>, IPixelConverter<Gray_16U, ARGB_16U>, IPixelConverter<Gray_16U, BGRA_8U>, IPixelConverter<Gray_16U, BGRA_16U>,
        IPixelConverter<Gray_16S, Gray_8U>, IPixelConverter<Gray_16S, Gray_8S>, IPixelConverter<Gray_16S, Gray_16U>, IPixelConverter<Gray_16S, Gray_32S>, IPixelConverter<Gray_16S, Gray_32F>, IPixelConverter<Gray_16S, RGB_8U>, IPixelConverter<Gray_16S, RGB_16U>, IPixelConverter<Gray_16S, BGR_8U>, IPixelConverter<Gray_16S, BGR_16U>, IPixelConverter<Gray_16S, ARGB_8U>, IPixelConverter<Gray_16S, ARGB_16U>, IPixelConverter<Gray_16S, BGRA_8U>, IPixelConverter<Gray_16S, BGRA_16U>,
        IPixelConverter<Gray_32S, Gray_8U>, IPixelConverter<Gray_32S, Gray_8S>, IPixelConverter<Gray_32S, Gray_16U>, IPixelConverter<Gray_32S, Gray_16S>, IPixelConverter<Gray_32S, Gray_32F>, IPixelConverter<Gray_32S, RGB_8U>, IPixelConverter<Gray_32S, RGB_16U>, IPixelConverter<Gray_32S, BGR_8U>, IPixelConverter<Gray_32S, BGR_16U>, IPixelConverter<Gray_32S, ARGB_8U>, IPixelConverter<Gray_32S, ARGB_16U>, IPixelConverter<Gray_32S, BGRA_8U>, IPixelConverter<Gray_32S, BGRA_16U>,
        IPixelConverter<Gray_32F, Gray_8U>, IPixelConverter<Gray_32F, Gray_8S>, IPixelConverter<Gray_32F, Gray_16U>, IPixelConverter<Gray_32F, Gray_16S>, IPixelConverter<Gray_32F, Gray_32S>, IPixelConverter<Gray_32F, RGB_8U>, IPixelConverter<Gray_32F, RGB_16U>, IPixelConverter<Gray_32F, BGR_8U>, IPixelConverter<Gray_32F, BGR_16U>, IPixelConverter<Gray_32F, ARGB_8U>, IPixelConverter<Gray_32F, ARGB_16U>, IPixelConverter<Gray_32F, BGRA_8U>, IPixelConverter<Gray_32F, BGRA_16U>,
        IPixelConverter<RGB_8U, Gray_8U>, IPixelConverter<RGB_8U, Gray_8S>, IPixelConverter<RGB_8U, Gray_16U>, IPixelConverter<RGB_8U, Gray_16S>, IPixelConverter<RGB_8U, Gray_32S>, IPixelConverter<RGB_8U, Gray_32F>, IPixelConverter<RGB_8U, RGB_16U>, IPixelConverter<RGB_8U, BGR_8U>, IPixelConverter<RGB_8U, BGR_16U>, IPixelConverter<RGB_8U, ARGB_8U>, IPixelConverter<RGB_8U, ARGB_16U>, IPixelConverter<RGB_8U, BGRA_8U>, IPixelConverter<RGB_8U, BGRA_16U>,
        IPixelConverter<RGB_16U, Gray_8U>, IPixelConverter<RGB_16U, Gray_8S>, IPixelConverter<RGB_16U, Gray_16U>, IPixelConverter<RGB_16U, Gray_16S>, IPixelConverter<RGB_16U, Gray_32S>, IPixelConverter<RGB_16U, Gray_32F>, IPixelConverter<RGB_16U, RGB_8U>, IPixelConverter<RGB_16U, BGR_8U>, IPixelConverter<RGB_16U, BGR_16U>, IPixelConverter<RGB_16U, ARGB_8U>, IPixelConverter<RGB_16U, ARGB_16U>, IPixelConverter<RGB_16U, BGRA_8U>, IPixelConverter<RGB_16U, BGRA_16U>,
        IPixelConverter<BGR_8U, Gray_8U>, IPixelConverter<BGR_8U, Gray_8S>, IPixelConverter<BGR_8U, Gray_16U>, IPixelConverter<BGR_8U, Gray_16S>, IPixelConverter<BGR_8U, Gray_32S>, IPixelConverter<BGR_8U, Gray_32F>, IPixelConverter<BGR_8U, RGB_8U>, IPixelConverter<BGR_8U, RGB_16U>, IPixelConverter<BGR_8U, BGR_16U>, IPixelConverter<BGR_8U, ARGB_8U>, IPixelConverter<BGR_8U, ARGB_16U>, IPixelConverter<BGR_8U, BGRA_8U>, IPixelConverter<BGR_8U, BGRA_16U>,
        IPixelConverter<BGR_16U, Gray_8U>, IPixelConverter<BGR_16U, Gray_8S>, IPixelConverter<BGR_16U, Gray_16U>, IPixelConverter<BGR_16U, Gray_16S>, IPixelConverter<BGR_16U, Gray_32S>, IPixelConverter<BGR_16U, Gray_32F>, IPixelConverter<BGR_16U, RGB_8U>, IPixelConverter<BGR_16U, RGB_16U>, IPixelConverter<BGR_16U, BGR_8U>, IPixelConverter<BGR_16U, ARGB_8U>, IPixelConverter<BGR_16U, ARGB_16U>, IPixelConverter<BGR_16U, BGRA_8U>, IPixelConverter<BGR_16U, BGRA_16U>,
        IPixelConverter<ARGB_8U, Gray_8U>, IPixelConverter<ARGB_8U, Gray_8S>, IPixelConverter<ARGB_8U, Gray_16U>, IPixelConverter<ARGB_8U, Gray_16S>, IPixelConverter<ARGB_8U, Gray_32S>, IPixelConverter<ARGB_8U, Gray_32F>, IPixelConverter<ARGB_8U, RGB_8U>, IPixelConverter<ARGB_8U, RGB_16U>, IPixelConverter<ARGB_8U, BGR_8U>, IPixelConverter<ARGB_8U, BGR_16U>, IPixelConverter<ARGB_8U, ARGB_16U>, IPixelConverter<ARGB_8U, BGRA_8U>, IPixelConverter<ARGB_8U, BGRA_16U>,
        IPixelConverter<ARGB_16U, Gray_8U>, IPixelConverter<ARGB_16U, Gray_8S>, IPixelConverter<ARGB_16U, Gray_16U>, IPixelConverter<ARGB_16U, Gray_16S>, IPixelConverter<ARGB_16U, Gray_32S>, IPixelConverter<ARGB_16U, Gray_32F>, IPixelConverter<ARGB_16U, RGB_8U>, IPixelConverter<ARGB_16U, RGB_16U>, IPixelConverter<ARGB_16U, BGR_8U>, IPixelConverter<ARGB_16U, BGR_16U>, IPixelConverter<ARGB_16U, ARGB_8U>, IPixelConverter<ARGB_16U, BGRA_8U>, IPixelConverter<ARGB_16U, BGRA_16U>,
        IPixelConverter<BGRA_8U, Gray_8U>, IPixelConverter<BGRA_8U, Gray_8S>, IPixelConverter<BGRA_8U, Gray_16U>, IPixelConverter<BGRA_8U, Gray_16S>, IPixelConverter<BGRA_8U, Gray_32S>, IPixelConverter<BGRA_8U, Gray_32F>, IPixelConverter<BGRA_8U, RGB_8U>, IPixelConverter<BGRA_8U, RGB_16U>, IPixelConverter<BGRA_8U, BGR_8U>, IPixelConverter<BGRA_8U, BGR_16U>, IPixelConverter<BGRA_8U, ARGB_8U>, IPixelConverter<BGRA_8U, ARGB_16U>, IPixelConverter<BGRA_8U, BGRA_16U>,
        IPixelConverter<BGRA_16U, Gray_8U>, IPixelConverter<BGRA_16U, Gray_8S>, IPixelConverter<BGRA_16U, Gray_16U>, IPixelConverter<BGRA_16U, Gray_16S>, IPixelConverter<BGRA_16U, Gray_32S>, IPixelConverter<BGRA_16U, Gray_32F>, IPixelConverter<BGRA_16U, RGB_8U>, IPixelConverter<BGRA_16U, RGB_16U>, IPixelConverter<BGRA_16U, BGR_8U>, IPixelConverter<BGRA_16U, BGR_16U>, IPixelConverter<BGRA_16U, ARGB_8U>, IPixelConverter<BGRA_16U, ARGB_16U>, IPixelConverter<BGRA_16U, BGRA_8U>
    {
        // Shared instance. The class has no instance fields, so this one object can serve every
        // caller without one call changing the result of another.
        public static readonly DefaultPixelConverter Instance = new DefaultPixelConverter();

        // Cvt_8U_8S subtracts 128, so 0 becomes -128 and 255 becomes 127. The signed value is a
        // shift of the same brightness, not the byte's bits read as signed.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_8U from, ref Gray_8S to) { to.Gray = Cvt_8U_8S(from.Gray); }
        // Widening multiplies by 65535/255, which is 257, so 255 reaches 65535 and 1 becomes
        // roughly 257 instead of staying 1. The float product is truncated, so an in-between
        // result can land one below the exact multiple.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_8U from, ref Gray_16U to) { to.Gray = Cvt_8U_16U(from.Gray); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_8U from, ref Gray_16S to) { to.Gray = Cvt_8U_16S(from.Gray); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_8U from, ref Gray_32S to) { to.Gray = Cvt_8U_32S(from.Gray); }
        // Cvt_8U_32F spreads 0 to 255 over -float.MaxValue to float.MaxValue, so the results have
        // huge magnitudes. An input of 128 lands near 1.3e36, not near 0.5.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_8U from, ref Gray_32F to) { to.Gray = Cvt_8U_32F(from.Gray); }
        // The chained assignment copies the byte unchanged into all three channels, so a gray of
        // 90 gives R, G and B of 90 each.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_8U from, ref RGB_8U to) { to.R = to.G = to.B = from.Gray; }
        // The 16-bit value is computed once, and the same ushort goes into R, G and B.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_8U from, ref RGB_16U to) { to.R = to.G = to.B = Cvt_8U_16U(from.Gray); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_8U from, ref BGR_8U to) { to.B = to.G = to.R = from.Gray; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_8U from, ref BGR_16U to) { to.B = to.G = to.R = Cvt_8U_16U(from.Gray); }
        // A gray source has no alpha, so targets with an alpha channel get an opaque 255 here and
        // 65535 in the 16-bit overloads.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_8U from, ref ARGB_8U to) { to.R = to.G = to.B = from.Gray;  to.A = 255; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_8U from, ref ARGB_16U to) { to.R = to.G = to.B = Cvt_8U_16U(from.Gray); to.A = 65535; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_8U from, ref BGRA_8U to) { to.B = to.G = to.R = from.Gray; to.A = 255; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_8U from, ref BGRA_16U to) { to.B = to.G = to.R = Cvt_8U_16U(from.Gray); to.A = 65535; }


        // Cvt_8S_8U adds 128, undoing the shift in Cvt_8U_8S: -128 becomes 0, 127 becomes 255, and
        // 0 lands near the middle.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_8S from, ref Gray_8U to) { to.Gray = Cvt_8S_8U(from.Gray); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_8S from, ref Gray_16U to) { to.Gray = Cvt_8S_16U(from.Gray); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_8S from, ref Gray_16S to) { to.Gray = Cvt_8S_16S(from.Gray); }
        // Cvt_8S_32S stretches the 256 signed steps across the whole int range, so -128 gives
        // int.MinValue and 127 gives int.MaxValue.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_8S from, ref Gray_32S to) { to.Gray = Cvt_8S_32S(from.Gray); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_8S from, ref Gray_32F to) { to.Gray = Cvt_8S_32F(from.Gray); }
        // A signed gray source is moved into the unsigned range before it is copied into the
        // channels, so a negative input still yields a valid channel value. An input of -128 gives
        // black, with all three channels at 0.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_8S from, ref RGB_8U to) { to.R = to.G = to.B = Cvt_8S_8U(from.Gray); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_8S from, ref RGB_16U to) { to.R = to.G = to.B = Cvt_8S_16U(from.Gray); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_8S from, ref BGR_8U to) { to.B = to.G = to.R = Cvt_8S_8U(from.Gray); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_8S from, ref BGR_16U to) { to.B = to.G = to.R = Cvt_8S_16U(from.Gray); }
        // Same pattern as the unsigned source: the shifted value fills the three channels and
        // alpha is set to 255, or to 65535 in the 16-bit overloads below.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_8S from, ref ARGB_8U to) { to.R = to.G = to.B = Cvt_8S_8U(from.Gray); to.A = 255; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_8S from, ref ARGB_16U to) { to.R = to.G = to.B = Cvt_8S_16U(from.Gray); to.A = 65535; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_8S from, ref BGRA_8U to) { to.B = to.G = to.R = Cvt_8S_8U(from.Gray); to.A = 255; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_8S from, ref BGRA_16U to) { to.B = to.G = to.R = Cvt_8S_16U(from.Gray); to.A = 65535; }

        // Cvt_16U_8U divides by 65535, scales by 255 and truncates. 65535 gives 255, 32768 gives
        // 127 (from 127.50), and any input up to 256 gives 0.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_16U from, ref Gray_8U to) { to.Gray = Cvt_16U_8U(from.Gray); }
        // The scaled value is shifted down by 128, and the sbyte cast truncates toward zero. So 0
        // gives -128, 65535 gives 127, and 32768, which computes to about -0.498, gives 0.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_16U from, ref Gray_8S to) { to.Gray = Cvt_16U_8S(from.Gray); }
        // Cvt_16U_16S is a shift by 32768, mapping 0 to -32768 and 65535 to 32767.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_16U from, ref Gray_16S to) { to.Gray = Cvt_16U_16S(from.Gray); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_16U from, ref Gray_32S to) { to.Gray = Cvt_16U_32S(from.Gray); }
        // 0 maps to -float.MaxValue and 65535 maps to float.MaxValue. The midpoint, about 32767.5,
        // is the input that would land near 0.0.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_16U from, ref Gray_32F to) { to.Gray = Cvt_16U_32F(from.Gray); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_16U from, ref RGB_8U to) { to.R = to.G = to.B = Cvt_16U_8U(from.Gray); }
        // Source and channels are both 16-bit unsigned, so the value is copied to each channel
        // with no scaling.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_16U from, ref RGB_16U to) { to.R = to.G = to.B = from.Gray; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_16U from, ref BGR_8U to) { to.B = to.G = to.R = Cvt_16U_8U(from.Gray); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_16U from, ref BGR_16U to) { to.B = to.G = to.R = from.Gray; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_16U from, ref ARGB_8U to) { to.R = to.G = to.B = Cvt_16U_8U(from.Gray); to.A = 255; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_16U from, ref ARGB_16U to) { to.R = to.G = to.B = from.Gray; to.A = 65535; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_16U from, ref BGRA_8U to) { to.B = to.G = to.R = Cvt_16U_8U(from.Gray); to.A = 255; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_16U from, ref BGRA_16U to) { to.B = to.G = to.R = from.Gray; to.A = 65535; }

        // Cvt_16S_8U adds 32768 before scaling to 0 through 255. So -32768 gives 0, 32767 gives
        // 255, and 0 gives 127 after truncating 127.50.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_16S from, ref Gray_8U to) { to.Gray = Cvt_16S_8U(from.Gray); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_16S from, ref Gray_8S to) { to.Gray = Cvt_16S_8S(from.Gray); }
        // Cvt_16S_16U adds 32768. The division and multiplication by 65535 cancel apart from float
        // rounding, so -32768 gives 0 and 32767 gives 65535.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_16S from, ref Gray_16U to) { to.Gray = Cvt_16S_16U(from.Gray); }
        // The quotient of the shifted value by 65535 is taken in float and then multiplied by
        // uint.MaxValue in double. So -32768 gives int.MinValue and 32767 gives int.MaxValue.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_16S from, ref Gray_32S to) { to.Gray = Cvt_16S_32S(from.Gray); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_16S from, ref Gray_32F to) { to.Gray = Cvt_16S_32F(from.Gray); }
        // The chosen 8-bit value is computed once and shared by R, G and B, so the three channels
        // always match.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_16S from, ref RGB_8U to) { to.R = to.G = to.B = Cvt_16S_8U(from.Gray); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_16S from, ref RGB_16U to) { to.R = to.G = to.B = Cvt_16S_16U(from.Gray); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_16S from, ref BGR_8U to) { to.B = to.G = to.R = Cvt_16S_8U(from.Gray); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_16S from, ref BGR_16U to) { to.B = to.G = to.R = Cvt_16S_16U(from.Gray); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_16S from, ref ARGB_8U to) { to.R = to.G = to.B = Cvt_16S_8U(from.Gray); to.A = 255; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_16S from, ref ARGB_16U to) { to.R = to.G = to.B = Cvt_16S_16U(from.Gray); to.A = 65535; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_16S from, ref BGRA_8U to) { to.B = to.G = to.R = Cvt_16S_8U(from.Gray); to.A = 255; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_16S from, ref BGRA_16U to) { to.B = to.G = to.R = Cvt_16S_16U(from.Gray); to.A = 65535; }

        // The Gray_32S helpers work in double, which holds every int and the offset 2147483648
        // exactly. Here int.MinValue gives 0, int.MaxValue gives 255, and 0 gives 127 from 127.50.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_32S from, ref Gray_8U to) { to.Gray = Cvt_32S_8U(from.Gray); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_32S from, ref Gray_8S to) { to.Gray = Cvt_32S_8S(from.Gray); }
        // Cvt_32S_16U maps int.MinValue to 0 and int.MaxValue to 65535. An input of 0 gives 32767,
        // from about 32767.5 truncated.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_32S from, ref Gray_16U to) { to.Gray = Cvt_32S_16U(from.Gray); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_32S from, ref Gray_16S to) { to.Gray = Cvt_32S_16S(from.Gray); }
        // The int range is stretched over plus and minus float.MaxValue, a slope of about 1.6e29
        // per step. So 0 becomes about 7.9e28 rather than 0.0, and the result is narrowed to float
        // at the end.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_32S from, ref Gray_32F to) { to.Gray = Cvt_32S_32F(from.Gray); }
        // The same Cvt_32S_8U value feeds every channel. A typical small int such as 0 or 1000
        // lands at 127, a mid gray.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_32S from, ref RGB_8U to) { to.R = to.G = to.B = Cvt_32S_8U(from.Gray); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_32S from, ref RGB_16U to) { to.R = to.G = to.B = Cvt_32S_16U(from.Gray); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_32S from, ref BGR_8U to) { to.B = to.G = to.R = Cvt_32S_8U(from.Gray); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_32S from, ref BGR_16U to) { to.B = to.G = to.R = Cvt_32S_16U(from.Gray); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_32S from, ref ARGB_8U to) { to.R = to.G = to.B = Cvt_32S_8U(from.Gray); to.A = 255; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_32S from, ref ARGB_16U to) { to.R = to.G = to.B = Cvt_32S_16U(from.Gray); to.A = 65535; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_32S from, ref BGRA_8U to) { to.B = to.G = to.R = Cvt_32S_8U(from.Gray); to.A = 255; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_32S from, ref BGRA_16U to) { to.B = to.G = to.R = Cvt_32S_16U(from.Gray); to.A = 65535; }

        // Gray_32F sources are read as spanning -float.MaxValue to float.MaxValue, so everyday
        // values such as 0.0 or 1.0 sit at the midpoint. Both give 127 here, from about 127.5
        // truncated.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_32F from, ref Gray_8U to) { to.Gray = Cvt_32F_8U(from.Gray); }
        // The midpoint lands at about -0.5 after the shift by 128, and truncation toward zero
        // turns it into 0. So 0.0 and 1.0 both give 0.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_32F from, ref Gray_8S to) { to.Gray = Cvt_32F_8S(from.Gray); }
        // Cvt_32F_16U sends 0.0 to 32767 (from 32767.5). float.MaxValue gives 65535 and
        // -float.MaxValue gives 0.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_32F from, ref Gray_16U to) { to.Gray = Cvt_32F_16U(from.Gray); }
        // As in the 8-bit signed case, 0.0 computes to about -0.5 and truncates to 0. The ends of
        // the float range reach -32768 and 32767.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_32F from, ref Gray_16S to) { to.Gray = Cvt_32F_16S(from.Gray); }
        // Cvt_32F_32S maps 0.0 to -0.5 before the cast, which truncates to 0. -float.MaxValue
        // gives int.MinValue and float.MaxValue gives int.MaxValue.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_32F from, ref Gray_32S to) { to.Gray = Cvt_32F_32S(from.Gray); }
        // Ordinary float gray values, whether between 0 and 1 or in the thousands, all produce the
        // same color of 127 in each channel, because they are tiny next to float.MaxValue.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_32F from, ref RGB_8U to) { to.R = to.G = to.B = Cvt_32F_8U(from.Gray); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_32F from, ref RGB_16U to) { to.R = to.G = to.B = Cvt_32F_16U(from.Gray); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_32F from, ref BGR_8U to) { to.B = to.G = to.R = Cvt_32F_8U(from.Gray); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_32F from, ref BGR_16U to) { to.B = to.G = to.R = Cvt_32F_16U(from.Gray); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_32F from, ref ARGB_8U to) { to.R = to.G = to.B = Cvt_32F_8U(from.Gray); to.A = 255; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_32F from, ref ARGB_16U to) { to.R = to.G = to.B = Cvt_32F_16U(from.Gray); to.A = 65535; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_32F from, ref BGRA_8U to) { to.B = to.G = to.R = Cvt_32F_8U(from.Gray); to.A = 255; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref Gray_32F from, ref BGRA_16U to) { to.B = to.G = to.R = Cvt_32F_16U(from.Gray); to.A = 65535; }

        // Luma uses weights 0.299 for R, 0.587 for G and 0.114 for B, which add up to 1.0. The sum
        // is computed in float and truncated by the byte cast, so R=200, G=100, B=50 gives 59.8 +
        // 58.7 + 5.7 = 124.2, which becomes 124.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref RGB_8U from, ref Gray_8U to) { to.Gray = (byte)(0.114f * from.B + 0.587f * from.G + 0.299f * from.R); }
        // Each channel is shifted into the signed range by Cvt_8U_8S before weighting. Because the
        // weights add up to 1.0, the sum stays within about -128 to 127, and the sbyte cast
        // truncates toward zero.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref RGB_8U from, ref Gray_8S to) { to.Gray = (sbyte)(0.114f * Cvt_8U_8S(from.B) + 0.587f * Cvt_8U_8S(from.G) + 0.299f * Cvt_8U_8S(from.R)); }
        // The channels are widened by about 257 before weighting, so the 16-bit gray stays in
        // proportion to the 8-bit one. White input lands near 65535.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref RGB_8U from, ref Gray_16U to) { to.Gray = (ushort)(0.114f * Cvt_8U_16U(from.B) + 0.587f * Cvt_8U_16U(from.G) + 0.299f * Cvt_8U_16U(from.R)); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref RGB_8U from, ref Gray_16S to) { to.Gray = (short)(0.114f * Cvt_8U_16S(from.B) + 0.587f * Cvt_8U_16S(from.G) + 0.299f * Cvt_8U_16S(from.R)); }
        // The channels are spread over the int range before weighting. The float sum can round
        // past the int limits, which is why it goes through Clamp_32S instead of a plain cast.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref RGB_8U from, ref Gray_32S to) { to.Gray = Clamp_32S(0.114f * Cvt_8U_32S(from.B) + 0.587f * Cvt_8U_32S(from.G) + 0.299f * Cvt_8U_32S(from.R)); }
        // Each channel is first spread across plus and minus float.MaxValue, and the float sum of
        // the weighted terms is stored directly. A gray of 128 in every channel gives about
        // 1.3e36.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref RGB_8U from, ref Gray_32F to) { to.Gray = 0.114f * Cvt_8U_32F(from.B) + 0.587f * Cvt_8U_32F(from.G) + 0.299f * Cvt_8U_32F(from.R); }
        // Each channel is widened separately by Cvt_8U_16U, so R=10 becomes roughly 2570. Neither
        // side has alpha.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref RGB_8U from, ref RGB_16U to) { to.R = Cvt_8U_16U(from.R); to.G = Cvt_8U_16U(from.G); to.B = Cvt_8U_16U(from.B); }
        // Fields are assigned by name, so each color keeps its value. Where the bytes sit in
        // memory is decided only by the two struct definitions.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref RGB_8U from, ref BGR_8U to) { to.B = from.B; to.G = from.G; to.R = from.R; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref RGB_8U from, ref BGR_16U to) { to.B = Cvt_8U_16U(from.B); to.G = Cvt_8U_16U(from.G); to.R = Cvt_8U_16U(from.R); }
        // The source has no alpha, so the result is made fully opaque with 255.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref RGB_8U from, ref ARGB_8U to) { to.R = from.R; to.G = from.G; to.B = from.B; to.A = 255; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref RGB_8U from, ref ARGB_16U to) { to.R = Cvt_8U_16U(from.R); to.G = Cvt_8U_16U(from.G); to.B = Cvt_8U_16U(from.B); to.A = 65535; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref RGB_8U from, ref BGRA_8U to) { to.B = from.B; to.G = from.G; to.R = from.R; to.A = 255; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref RGB_8U from, ref BGRA_16U to) { to.B = Cvt_8U_16U(from.B); to.G = Cvt_8U_16U(from.G); to.R = Cvt_8U_16U(from.R); to.A = 65535; }

        // Each 16-bit channel is narrowed to 0 through 255 before weighting, so truncation happens
        // twice: once per channel and once on the weighted sum.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref RGB_16U from, ref Gray_8U to) { to.Gray = (byte)(0.114f * Cvt_16U_8U(from.B) + 0.587f * Cvt_16U_8U(from.G) + 0.299f * Cvt_16U_8U(from.R)); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref RGB_16U from, ref Gray_8S to) { to.Gray = (sbyte)(0.114f * Cvt_16U_8S(from.B) + 0.587f * Cvt_16U_8S(from.G) + 0.299f * Cvt_16U_8S(from.R)); }
        // Source and target share the 16-bit unsigned range, so the weights apply to the raw
        // channels with no rescaling. R=G=B=1000 gives about 1000.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref RGB_16U from, ref Gray_16U to) { to.Gray = (ushort)(0.114f * from.B + 0.587f * from.G + 0.299f * from.R); }
        // Each channel is shifted down by 32768 before weighting, so a black pixel lands near
        // -32768 and a white one near 32767.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref RGB_16U from, ref Gray_16S to) { to.Gray = (short)(0.114f * Cvt_16U_16S(from.B) + 0.587f * Cvt_16U_16S(from.G) + 0.299f * Cvt_16U_16S(from.R)); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref RGB_16U from, ref Gray_32S to) { to.Gray = Clamp_32S(0.114f * Cvt_16U_32S(from.B) + 0.587f * Cvt_16U_32S(from.G) + 0.299f * Cvt_16U_32S(from.R)); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref RGB_16U from, ref Gray_32F to) { to.Gray = 0.114f * Cvt_16U_32F(from.B) + 0.587f * Cvt_16U_32F(from.G) + 0.299f * Cvt_16U_32F(from.R); }
        // Each channel is divided by about 257 and truncated, so 65535 gives 255 and 1000 gives 3
        // (from 3.89).
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref RGB_16U from, ref RGB_8U to) { to.R = Cvt_16U_8U(from.R); to.G = Cvt_16U_8U(from.G); to.B = Cvt_16U_8U(from.B); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref RGB_16U from, ref BGR_8U to) { to.B = Cvt_16U_8U(from.B); to.G = Cvt_16U_8U(from.G); to.R = Cvt_16U_8U(from.R); }
        // The depth is the same, so the three channels are copied unchanged by name.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref RGB_16U from, ref BGR_16U to) { to.B = from.B; to.G = from.G; to.R = from.R; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref RGB_16U from, ref ARGB_8U to) { to.R = Cvt_16U_8U(from.R); to.G = Cvt_16U_8U(from.G); to.B = Cvt_16U_8U(from.B); to.A = 255; }
        // The channels are copied unchanged, and alpha is set to 65535 because the source has
        // none.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref RGB_16U from, ref ARGB_16U to) { to.R = from.R; to.G = from.G; to.B = from.B; to.A = 65535; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref RGB_16U from, ref BGRA_8U to) { to.B = Cvt_16U_8U(from.B); to.G = Cvt_16U_8U(from.G); to.R = Cvt_16U_8U(from.R); to.A = 255; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref RGB_16U from, ref BGRA_16U to) { to.B = from.B; to.G = from.G; to.R = from.R; to.A = 65535; }

        // BGR sources use the same formulas as RGB sources. Channels are read by field name, so
        // their order in memory has no effect on the result.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref BGR_8U from, ref Gray_8U to) { to.Gray = (byte)(0.114f * from.B + 0.587f * from.G + 0.299f * from.R); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref BGR_8U from, ref Gray_8S to) { to.Gray = (sbyte)(0.114f * Cvt_8U_8S(from.B) + 0.587f * Cvt_8U_8S(from.G) + 0.299f * Cvt_8U_8S(from.R)); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref BGR_8U from, ref Gray_16U to) { to.Gray = (ushort)(0.114f * Cvt_8U_16U(from.B) + 0.587f * Cvt_8U_16U(from.G) + 0.299f * Cvt_8U_16U(from.R)); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref BGR_8U from, ref Gray_16S to) { to.Gray = (short)(0.114f * Cvt_8U_16S(from.B) + 0.587f * Cvt_8U_16S(from.G) + 0.299f * Cvt_8U_16S(from.R)); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref BGR_8U from, ref Gray_32S to) { to.Gray = Clamp_32S(0.114f * Cvt_8U_32S(from.B) + 0.587f * Cvt_8U_32S(from.G) + 0.299f * Cvt_8U_32S(from.R)); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref BGR_8U from, ref Gray_32F to) { to.Gray = 0.114f * Cvt_8U_32F(from.B) + 0.587f * Cvt_8U_32F(from.G) + 0.299f * Cvt_8U_32F(from.R); }
        // The channels are copied one by one by name, so each color keeps its value even though
        // the two layouts differ.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref BGR_8U from, ref RGB_8U to) { to.R = from.R; to.G = from.G; to.B = from.B; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref BGR_8U from, ref RGB_16U to) { to.R = Cvt_8U_16U(from.R); to.G = Cvt_8U_16U(from.G); to.B = Cvt_8U_16U(from.B); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref BGR_8U from, ref BGR_16U to) { to.B = Cvt_8U_16U(from.B); to.G = Cvt_8U_16U(from.G); to.R = Cvt_8U_16U(from.R); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref BGR_8U from, ref ARGB_8U to) { to.R = from.R; to.G = from.G; to.B = from.B; to.A = 255; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref BGR_8U from, ref ARGB_16U to) { to.R = Cvt_8U_16U(from.R); to.G = Cvt_8U_16U(from.G); to.B = Cvt_8U_16U(from.B); to.A = 65535; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref BGR_8U from, ref BGRA_8U to) { to.B = from.B; to.G = from.G; to.R = from.R; to.A = 255; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref BGR_8U from, ref BGRA_16U to) { to.B = Cvt_8U_16U(from.B); to.G = Cvt_8U_16U(from.G); to.R = Cvt_8U_16U(from.R); to.A = 65535; }

        // As with the RGB_16U source, each channel is narrowed to 8 bits before weighting, and the
        // sum is truncated again by the byte cast.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref BGR_16U from, ref Gray_8U to) { to.Gray = (byte)(0.114f * Cvt_16U_8U(from.B) + 0.587f * Cvt_16U_8U(from.G) + 0.299f * Cvt_16U_8U(from.R)); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref BGR_16U from, ref Gray_8S to) { to.Gray = (sbyte)(0.114f * Cvt_16U_8S(from.B) + 0.587f * Cvt_16U_8S(from.G) + 0.299f * Cvt_16U_8S(from.R)); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref BGR_16U from, ref Gray_16U to) { to.Gray = (ushort)(0.114f * from.B + 0.587f * from.G + 0.299f * from.R); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref BGR_16U from, ref Gray_16S to) { to.Gray = (short)(0.114f * Cvt_16U_16S(from.B) + 0.587f * Cvt_16U_16S(from.G) + 0.299f * Cvt_16U_16S(from.R)); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref BGR_16U from, ref Gray_32S to) { to.Gray = Clamp_32S(0.114f * Cvt_16U_32S(from.B) + 0.587f * Cvt_16U_32S(from.G) + 0.299f * Cvt_16U_32S(from.R)); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref BGR_16U from, ref Gray_32F to) { to.Gray = 0.114f * Cvt_16U_32F(from.B) + 0.587f * Cvt_16U_32F(from.G) + 0.299f * Cvt_16U_32F(from.R); }
        // Each 16-bit channel is narrowed independently by Cvt_16U_8U, with truncation.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref BGR_16U from, ref RGB_8U to) { to.R = Cvt_16U_8U(from.R); to.G = Cvt_16U_8U(from.G); to.B = Cvt_16U_8U(from.B); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref BGR_16U from, ref RGB_16U to) { to.R = from.R; to.G = from.G; to.B = from.B; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref BGR_16U from, ref BGR_8U to) { to.B = Cvt_16U_8U(from.B); to.G = Cvt_16U_8U(from.G); to.R = Cvt_16U_8U(from.R); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref BGR_16U from, ref ARGB_8U to) { to.R = Cvt_16U_8U(from.R); to.G = Cvt_16U_8U(from.G); to.B = Cvt_16U_8U(from.B); to.A = 255; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref BGR_16U from, ref ARGB_16U to) { to.R = from.R; to.G = from.G; to.B = from.B; to.A = 65535; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref BGR_16U from, ref BGRA_8U to) { to.B = Cvt_16U_8U(from.B); to.G = Cvt_16U_8U(from.G); to.R = Cvt_16U_8U(from.R); to.A = 255; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref BGR_16U from, ref BGRA_16U to) { to.B = from.B; to.G = from.G; to.R = from.R; to.A = 65535; }

        // The weighted sum reads only R, G and B, so alpha is dropped. A fully transparent pixel
        // gives the same gray as an opaque one of the same color.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref ARGB_8U from, ref Gray_8U to) { to.Gray = (byte)(0.114f * from.B + 0.587f * from.G + 0.299f * from.R); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref ARGB_8U from, ref Gray_8S to) { to.Gray = (sbyte)(0.114f * Cvt_8U_8S(from.B) + 0.587f * Cvt_8U_8S(from.G) + 0.299f * Cvt_8U_8S(from.R)); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref ARGB_8U from, ref Gray_16U to) { to.Gray = (ushort)(0.114f * Cvt_8U_16U(from.B) + 0.587f * Cvt_8U_16U(from.G) + 0.299f * Cvt_8U_16U(from.R)); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref ARGB_8U from, ref Gray_16S to) { to.Gray = (short)(0.114f * Cvt_8U_16S(from.B) + 0.587f * Cvt_8U_16S(from.G) + 0.299f * Cvt_8U_16S(from.R)); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref ARGB_8U from, ref Gray_32S to) { to.Gray = Clamp_32S(0.114f * Cvt_8U_32S(from.B) + 0.587f * Cvt_8U_32S(from.G) + 0.299f * Cvt_8U_32S(from.R)); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref ARGB_8U from, ref Gray_32F to) { to.Gray = 0.114f * Cvt_8U_32F(from.B) + 0.587f * Cvt_8U_32F(from.G) + 0.299f * Cvt_8U_32F(from.R); }
        // The target has no alpha, so A is discarded and only the three color channels carry over.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref ARGB_8U from, ref RGB_8U to) { to.R = from.R; to.G = from.G; to.B = from.B; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref ARGB_8U from, ref RGB_16U to) { to.R = Cvt_8U_16U(from.R); to.G = Cvt_8U_16U(from.G); to.B = Cvt_8U_16U(from.B); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref ARGB_8U from, ref BGR_8U to) { to.B = from.B; to.G = from.G; to.R = from.R; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref ARGB_8U from, ref BGR_16U to) { to.B = Cvt_8U_16U(from.B); to.G = Cvt_8U_16U(from.G); to.R = Cvt_8U_16U(from.R); }
        // Alpha is widened with the same factor of about 257 as the colors, so 255 becomes 65535
        // and 0 stays 0.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref ARGB_8U from, ref ARGB_16U to) { to.A = Cvt_8U_16U(from.A); to.R = Cvt_8U_16U(from.R); to.G = Cvt_8U_16U(from.G); to.B = Cvt_8U_16U(from.B); }
        // All four fields are copied by name, alpha included, with no scaling between these two
        // 8-bit layouts.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref ARGB_8U from, ref BGRA_8U to) { to.B = from.B; to.G = from.G; to.R = from.R; to.A = from.A; }
        // All four channels, alpha included, are widened with Cvt_8U_16U.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref ARGB_8U from, ref BGRA_16U to) { to.B = Cvt_8U_16U(from.B); to.G = Cvt_8U_16U(from.G); to.R = Cvt_8U_16U(from.R); to.A = Cvt_8U_16U(from.A); }

        // Only R, G and B are narrowed and weighted. A from the 16-bit source plays no part in the
        // gray value.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref ARGB_16U from, ref Gray_8U to) { to.Gray = (byte)(0.114f * Cvt_16U_8U(from.B) + 0.587f * Cvt_16U_8U(from.G) + 0.299f * Cvt_16U_8U(from.R)); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref ARGB_16U from, ref Gray_8S to) { to.Gray = (sbyte)(0.114f * Cvt_16U_8S(from.B) + 0.587f * Cvt_16U_8S(from.G) + 0.299f * Cvt_16U_8S(from.R)); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref ARGB_16U from, ref Gray_16U to) { to.Gray = (ushort)(0.114f * from.B + 0.587f * from.G + 0.299f * from.R); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref ARGB_16U from, ref Gray_16S to) { to.Gray = (short)(0.114f * Cvt_16U_16S(from.B) + 0.587f * Cvt_16U_16S(from.G) + 0.299f * Cvt_16U_16S(from.R)); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref ARGB_16U from, ref Gray_32S to) { to.Gray = Clamp_32S(0.114f * Cvt_16U_32S(from.B) + 0.587f * Cvt_16U_32S(from.G) + 0.299f * Cvt_16U_32S(from.R)); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref ARGB_16U from, ref Gray_32F to) { to.Gray = 0.114f * Cvt_16U_32F(from.B) + 0.587f * Cvt_16U_32F(from.G) + 0.299f * Cvt_16U_32F(from.R); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref ARGB_16U from, ref RGB_8U to) { to.R = Cvt_16U_8U(from.R); to.G = Cvt_16U_8U(from.G); to.B = Cvt_16U_8U(from.B); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref ARGB_16U from, ref RGB_16U to) { to.R = from.R; to.G = from.G; to.B = from.B; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref ARGB_16U from, ref BGR_8U to) { to.B = Cvt_16U_8U(from.B); to.G = Cvt_16U_8U(from.G); to.R = Cvt_16U_8U(from.R); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref ARGB_16U from, ref BGR_16U to) { to.B = from.B; to.G = from.G; to.R = from.R; }
        // Alpha is narrowed and truncated like the colors, so 65535 gives 255 but any alpha up to
        // 256 becomes 0, which is fully transparent.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref ARGB_16U from, ref ARGB_8U to) { to.A = Cvt_16U_8U(from.A); to.R = Cvt_16U_8U(from.R); to.G = Cvt_16U_8U(from.G); to.B = Cvt_16U_8U(from.B); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref ARGB_16U from, ref BGRA_8U to) { to.B = Cvt_16U_8U(from.B); to.G = Cvt_16U_8U(from.G); to.R = Cvt_16U_8U(from.R); to.A = Cvt_16U_8U(from.A); }
        // Same depth, so all four channels, alpha included, are copied unchanged.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref ARGB_16U from, ref BGRA_16U to) { to.B = from.B; to.G = from.G; to.R = from.R; to.A = from.A; }

        // As with the other alpha-carrying sources, A is ignored and only the three colors are
        // weighted.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref BGRA_8U from, ref Gray_8U to) { to.Gray = (byte)(0.114f * from.B + 0.587f * from.G + 0.299f * from.R); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref BGRA_8U from, ref Gray_8S to) { to.Gray = (sbyte)(0.114f * Cvt_8U_8S(from.B) + 0.587f * Cvt_8U_8S(from.G) + 0.299f * Cvt_8U_8S(from.R)); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref BGRA_8U from, ref Gray_16U to) { to.Gray = (ushort)(0.114f * Cvt_8U_16U(from.B) + 0.587f * Cvt_8U_16U(from.G) + 0.299f * Cvt_8U_16U(from.R)); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref BGRA_8U from, ref Gray_16S to) { to.Gray = (short)(0.114f * Cvt_8U_16S(from.B) + 0.587f * Cvt_8U_16S(from.G) + 0.299f * Cvt_8U_16S(from.R)); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref BGRA_8U from, ref Gray_32S to) { to.Gray = Clamp_32S(0.114f * Cvt_8U_32S(from.B) + 0.587f * Cvt_8U_32S(from.G) + 0.299f * Cvt_8U_32S(from.R)); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref BGRA_8U from, ref Gray_32F to) { to.Gray = 0.114f * Cvt_8U_32F(from.B) + 0.587f * Cvt_8U_32F(from.G) + 0.299f * Cvt_8U_32F(from.R); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref BGRA_8U from, ref RGB_8U to) { to.R = from.R; to.G = from.G; to.B = from.B; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref BGRA_8U from, ref RGB_16U to) { to.R = Cvt_8U_16U(from.R); to.G = Cvt_8U_16U(from.G); to.B = Cvt_8U_16U(from.B); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref BGRA_8U from, ref BGR_8U to) { to.B = from.B; to.G = from.G; to.R = from.R; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref BGRA_8U from, ref BGR_16U to) { to.B = Cvt_8U_16U(from.B); to.G = Cvt_8U_16U(from.G); to.R = Cvt_8U_16U(from.R); }
        // All four fields are copied by name, so alpha keeps its value across the two 8-bit
        // layouts.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref BGRA_8U from, ref ARGB_8U to) { to.A = from.A; to.R = from.R; to.G = from.G; to.B = from.B; }
        // Alpha is widened along with the colors, so an 8-bit alpha of 128 becomes roughly 32896.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref BGRA_8U from, ref ARGB_16U to) { to.A = Cvt_8U_16U(from.A); to.R = Cvt_8U_16U(from.R); to.G = Cvt_8U_16U(from.G); to.B = Cvt_8U_16U(from.B); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref BGRA_8U from, ref BGRA_16U to) { to.B = Cvt_8U_16U(from.B); to.G = Cvt_8U_16U(from.G); to.R = Cvt_8U_16U(from.R); to.A = Cvt_8U_16U(from.A); }

        // The three colors are narrowed to 8 bits, weighted and truncated. Alpha does not enter
        // the sum.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref BGRA_16U from, ref Gray_8U to) { to.Gray = (byte)(0.114f * Cvt_16U_8U(from.B) + 0.587f * Cvt_16U_8U(from.G) + 0.299f * Cvt_16U_8U(from.R)); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref BGRA_16U from, ref Gray_8S to) { to.Gray = (sbyte)(0.114f * Cvt_16U_8S(from.B) + 0.587f * Cvt_16U_8S(from.G) + 0.299f * Cvt_16U_8S(from.R)); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref BGRA_16U from, ref Gray_16U to) { to.Gray = (ushort)(0.114f * from.B + 0.587f * from.G + 0.299f * from.R); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref BGRA_16U from, ref Gray_16S to) { to.Gray = (short)(0.114f * Cvt_16U_16S(from.B) + 0.587f * Cvt_16U_16S(from.G) + 0.299f * Cvt_16U_16S(from.R)); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref BGRA_16U from, ref Gray_32S to) { to.Gray = Clamp_32S(0.114f * Cvt_16U_32S(from.B) + 0.587f * Cvt_16U_32S(from.G) + 0.299f * Cvt_16U_32S(from.R)); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref BGRA_16U from, ref Gray_32F to) { to.Gray = 0.114f * Cvt_16U_32F(from.B) + 0.587f * Cvt_16U_32F(from.G) + 0.299f * Cvt_16U_32F(from.R); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref BGRA_16U from, ref RGB_8U to) { to.R = Cvt_16U_8U(from.R); to.G = Cvt_16U_8U(from.G); to.B = Cvt_16U_8U(from.B); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref BGRA_16U from, ref RGB_16U to) { to.R = from.R; to.G = from.G; to.B = from.B; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref BGRA_16U from, ref BGR_8U to) { to.B = Cvt_16U_8U(from.B); to.G = Cvt_16U_8U(from.G); to.R = Cvt_16U_8U(from.R); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref BGRA_16U from, ref BGR_16U to) { to.B = from.B; to.G = from.G; to.R = from.R; }
        // Alpha and the colors are each narrowed by Cvt_16U_8U, so a 16-bit alpha below 257 ends
        // up as 0.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref BGRA_16U from, ref ARGB_8U to) { to.A = Cvt_16U_8U(from.A); to.R = Cvt_16U_8U(from.R); to.G = Cvt_16U_8U(from.G); to.B = Cvt_16U_8U(from.B); }
        // Same depth, so A, R, G and B are copied unchanged by name.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref BGRA_16U from, ref ARGB_16U to) { to.A = from.A; to.R = from.R; to.G = from.G; to.B = from.B; }
        // All four channels are narrowed independently, each with its own truncation.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Convert(ref BGRA_16U from, ref BGRA_8U to) { to.B = Cvt_16U_8U(from.B); to.G = Cvt_16U_8U(from.G); to.R = Cvt_16U_8U(from.R); to.A = Cvt_16U_8U(from.A); }




        // value - sbyte.MinValue is value + 128 computed in int, giving 0 through 255. The divide
        // and multiply by 255 cancel apart from float rounding, and the byte cast truncates.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static byte Cvt_8S_8U(sbyte value) { return (byte)((value - sbyte.MinValue) / (float)byte.MaxValue * byte.MaxValue); }
        // The value's share of 65535 is computed in float, scaled by 255 and truncated. So 65535
        // gives 255 and 32768 gives 127, from 127.50.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static byte Cvt_16U_8U(ushort value) { return (byte)(value / (float)ushort.MaxValue * byte.MaxValue); }
        // Adding 32768 in int moves the short into 0 through 65535 before scaling. So -32768 gives
        // 0, 0 gives 127, and 32767 gives 255.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static byte Cvt_16S_8U(short value) { return (byte)((value - short.MinValue) / (float)ushort.MaxValue * byte.MaxValue); }
        // Converting int.MinValue to double makes the subtraction double arithmetic, so the offset
        // 2147483648 and the divisor uint.MaxValue are exact. int.MaxValue gives 255 and 0 gives
        // 127.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static byte Cvt_32S_8U(int value) { return (byte)((value - (double)int.MinValue) / uint.MaxValue * byte.MaxValue); }
        // float.MinValue is -float.MaxValue, so twice float.MaxValue is the full span. That span
        // is too large for float, so it is computed in double. -float.MaxValue gives 0,
        // float.MaxValue gives 255, and 0.0 gives 127.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static byte Cvt_32F_8U(float value) { return (byte)((value - (double)float.MinValue) / (((double)float.MaxValue) * 2) * byte.MaxValue); }

        // The divide and multiply by 255 leave the value nearly unchanged, and adding
        // sbyte.MinValue shifts it down by 128. So 0 gives -128 and 255 gives 127.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static sbyte Cvt_8U_8S(byte value) { return (sbyte)(value / (float)byte.MaxValue * byte.MaxValue + sbyte.MinValue); }
        // The value is scaled to 0 through 255 and shifted down by 128. The sbyte cast truncates
        // toward zero, so 0 gives -128, 65535 gives 127, and 32768, at about -0.498, gives 0.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static sbyte Cvt_16U_8S(ushort value) { return (sbyte)(value / (float)ushort.MaxValue * byte.MaxValue + sbyte.MinValue); }
        // The short is offset by 32768, scaled to 0 through 255 and shifted down by 128. So -32768
        // gives -128, 32767 gives 127, and 0 gives 0 after truncating about -0.498.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static sbyte Cvt_16S_8S(short value) { return (sbyte)((value - short.MinValue) / (float)ushort.MaxValue * byte.MaxValue + sbyte.MinValue); }
        // Computed in double like Cvt_32S_8U and then shifted down by 128. So int.MinValue gives
        // -128, int.MaxValue gives 127, and 0 lands at about -0.5, which truncates to 0.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static sbyte Cvt_32S_8S(int value) { return (sbyte)((value - (double)int.MinValue) / uint.MaxValue * byte.MaxValue + sbyte.MinValue); }
        // Finite floats are placed on the span from -float.MaxValue to float.MaxValue in double
        // and shifted by 128. So the two ends give -128 and 127, and 0.0 gives 0.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static sbyte Cvt_32F_8S(float value) { return (sbyte)((value - (double)float.MinValue) / (((double)float.MaxValue) * 2) * byte.MaxValue + sbyte.MinValue); }

        // Dividing by 255 and multiplying by 65535 amounts to multiplying by 257, with float
        // rounding and truncation. So 255 gives 65535 and 0 gives 0.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static ushort Cvt_8U_16U(byte value) { return (ushort)(value / (float)byte.MaxValue * ushort.MaxValue); }
        // Adding 128 first puts the sbyte in 0 through 255 before widening. So -128 gives 0 and
        // 127 gives 65535.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static ushort Cvt_8S_16U(sbyte value) { return (ushort)((value - sbyte.MinValue) / (float)byte.MaxValue * ushort.MaxValue); }
        // This amounts to adding 32768, since the division and multiplication by 65535 cancel
        // apart from float rounding. So -32768 gives 0 and 32767 gives 65535.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static ushort Cvt_16S_16U(short value) { return (ushort)((value - short.MinValue) / (float)ushort.MaxValue * ushort.MaxValue); }
        // Computed in double. int.MinValue gives 0, int.MaxValue gives 65535, and 0 gives 32767,
        // from about 32767.5 truncated.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static ushort Cvt_32S_16U(int value) { return (ushort)((value - (double)int.MinValue) / uint.MaxValue * ushort.MaxValue); }
        // The value's position between -float.MaxValue and float.MaxValue is scaled to 0 through
        // 65535. Values of ordinary size all sit near 32767.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static ushort Cvt_32F_16U(float value) { return (ushort)((value - (double)float.MinValue) / (((double)float.MaxValue) * 2) * ushort.MaxValue); }

        // The byte is widened by about 257 and then shifted down by 32768. So 0 gives -32768, 255
        // gives 32767, and 128 gives about 128.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static short Cvt_8U_16S(byte value) { return (short)(value / (float)byte.MaxValue * ushort.MaxValue + short.MinValue); }
        // The sbyte is first moved to 0 through 255 by adding 128, then handled as in Cvt_8U_16S.
        // So -128 gives -32768 and 127 gives 32767.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static short Cvt_8S_16S(sbyte value) { return (short)((value - sbyte.MinValue) / (float)byte.MaxValue * ushort.MaxValue + short.MinValue); }
        // The scaling by 65535 cancels out, leaving a shift down by 32768. So 0 gives -32768 and
        // 65535 gives 32767.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static short Cvt_16U_16S(ushort value) { return (short)(value / (float)ushort.MaxValue * ushort.MaxValue + short.MinValue); }
        // Computed in double and shifted by 32768. So int.MinValue gives -32768, int.MaxValue
        // gives 32767, and 0 gives 0 after truncating about -0.5.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static short Cvt_32S_16S(int value) { return (short)((value - (double)int.MinValue) / uint.MaxValue * ushort.MaxValue + short.MinValue); }
        // The ends of the float range map to -32768 and 32767. Mid-range inputs such as 0.0
        // compute to about -0.5 and truncate to 0.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static short Cvt_32F_16S(float value) { return (short)((value - (double)float.MinValue) / (((double)float.MaxValue) * 2) * ushort.MaxValue + short.MinValue); }

        // The quotient value/255 keeps only float precision. It is then multiplied by
        // uint.MaxValue in double and shifted by int.MinValue, so 0 gives int.MinValue and 255
        // gives int.MaxValue.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static int Cvt_8U_32S(byte value) { return (int)(value / (float)byte.MaxValue * (double)uint.MaxValue + int.MinValue); }
        // Adding 128 places the sbyte in 0 through 255 first. So -128 gives int.MinValue and 127
        // gives int.MaxValue.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static int Cvt_8S_32S(sbyte value) { return (int)((value - sbyte.MinValue) / (float)byte.MaxValue * (double)uint.MaxValue + int.MinValue); }
        // The same pattern over 65535 steps: 0 gives int.MinValue and 65535 gives int.MaxValue.
        // The float quotient limits how finely the in-between values are placed.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static int Cvt_16U_32S(ushort value) { return (int)(value / (float)ushort.MaxValue * (double)uint.MaxValue + int.MinValue); }
        // The short is offset by 32768, then stretched over the int range. So -32768 gives
        // int.MinValue and 32767 gives int.MaxValue.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static int Cvt_16S_32S(short value) { return (int)((value - short.MinValue) / (float)ushort.MaxValue * (double)uint.MaxValue + int.MinValue); }
        // Here uint.MaxValue is promoted to double by the surrounding arithmetic. float.MaxValue
        // gives int.MaxValue, -float.MaxValue gives int.MinValue, and 0.0 gives -0.5, which
        // truncates to 0.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static int Cvt_32F_32S(float value) { return (int)((value - (double)float.MinValue) / (((double)float.MaxValue) * 2) * uint.MaxValue + int.MinValue); }
        // Keeps a float weighted sum inside the int range before the cast, so a sum that rounds
        // just past either end lands on int.MinValue or int.MaxValue.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static int Clamp_32S(double value) { return (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, value)); }

        // The double arithmetic spans 2 times float.MaxValue before the final narrowing to float.
        // So 0 gives -float.MaxValue, 255 gives float.MaxValue, and 128 gives about 1.3e36.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static float Cvt_8U_32F(byte value) { return (float)(value / (float)byte.MaxValue * (((double)float.MaxValue) * 2) + float.MinValue); }
        // Adding 128 puts the sbyte in 0 through 255 first. So -128 gives -float.MaxValue and 127
        // gives float.MaxValue.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static float Cvt_8S_32F(sbyte value) { return (float)((value - sbyte.MinValue) / (float)byte.MaxValue * (((double)float.MaxValue) * 2) + float.MinValue); }
        // 0 gives -float.MaxValue and 65535 gives float.MaxValue. Neighboring inputs end up about
        // 1e34 apart.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static float Cvt_16U_32F(ushort value) { return (float)(value / (float)ushort.MaxValue * (((double)float.MaxValue) * 2) + float.MinValue); }
        // The short is offset by 32768 and then mapped as in Cvt_16U_32F. So -32768 gives
        // -float.MaxValue and 32767 gives float.MaxValue.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static float Cvt_16S_32F(short value) { return (float)((value - short.MinValue) / (float)ushort.MaxValue * (((double)float.MaxValue) * 2) + float.MinValue); }
        // Computed wholly in double before narrowing. int.MinValue gives -float.MaxValue,
        // int.MaxValue gives float.MaxValue, and 0 gives about 7.9e28.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static float Cvt_32S_32F(int value) { return (float)((value - (double)int.MinValue) / uint.MaxValue * (((double)float.MaxValue) * 2) + float.MinValue); }
    }
}
