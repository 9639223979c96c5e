/*
 * Exposes native shape-drawing routines from GDICpp.dll to .NET code that works on 8-bit grayscale
 * pixel buffers. Each routine has two public forms. One takes a raw pointer with width, stride and
 * height and forwards everything straight to the matching extern. The other takes a
 * System.Drawing.Bitmap, locks the whole image for read and write, passes the locked Scan0, Width,
 * Stride and Height to the same extern, and then unlocks it. No state is kept between calls, EnvID
 * and Val reach native code unchanged, and every Bitmap form silently skips images that are not
 * Format8bppIndexed.
 */
using System;
using System.Drawing.Imaging;
using System.Drawing;
using System.Runtime.InteropServices;

namespace GDICpp
{
    /// <summary>
    /// Declares no fields and every member is static, so calls share nothing on the managed side
    /// beyond what the native library itself keeps. The externs are protected rather than private,
    /// so a derived class can call them directly and bypass the public wrappers and their format
    /// check.
    /// </summary>
    public class SpecialElement
    {
        /// <summary>
        /// Each extern gets a Dll-suffixed managed name and is mapped onto the real export through
        /// EntryPoint, so it does not clash with the public IntPtr overload that has the same
        /// parameter list. Cdecl makes the caller pop the arguments, and this must agree with how
        /// the export was built. The library is resolved on first call: a missing GDICpp.dll throws
        /// DllNotFoundException and a missing export throws EntryPointNotFoundException. IntPtr is
        /// pointer-sized, so the process bitness must match the DLL.
        /// </summary>
        [DllImport("GDICpp.dll", EntryPoint = "DrawSquareRoundThermal", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void DrawSquareRoundThermalDll(int nID, IntPtr puchMono, int nWidth, int nStride, int nHeight, float fCenX, float fCenY, float fOuterSize, float fInnerDiameter, float fGapAngle, int nSpokeNumber, float fSpokeGapSize, int nVal);
        
        /// <summary>
        /// Same argument layout as the extern above, except that the second size is called
        /// InnerSize rather than InnerDiameter. Both are single floats, so the marshaled call has
        /// exactly the same shape and only the export name tells them apart.
        /// </summary>
        [DllImport("GDICpp.dll", EntryPoint = "DrawSquareThermal", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void DrawSquareThermalDll(int nID, IntPtr puchMono, int nWidth, int nStride, int nHeight, float fCenX, float fCenY, float fOuterSize, float fInnerSize, float fGapAngle, int nSpokeNumber, float fSpokeGapSize, int nVal);
        
        /// <summary>
        /// Takes a separate outer width and height plus fAirGap, where the square variants take one
        /// outer size and an inner size. That puts one more float before fGapAngle, so the two call
        /// shapes cannot be swapped without a compile error.
        /// </summary>
        [DllImport("GDICpp.dll", EntryPoint = "DrawRectangularThermal", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void DrawRectangularThermalDll(int nID, IntPtr puchMono, int nWidth, int nStride, int nHeight, float fCenX, float fCenY, float fOuterWidth, float fOuterHeight, float fAirGap, float fGapAngle, int nSpokeNumber, float fSpokeGapSize, int nVal);
        
        /// <summary>
        /// Has no fGapAngle or nSpokeNumber parameter. fSpokeGapSize follows the two sizes directly
        /// and is followed by nVal, which is why the line wrappers carry fewer arguments than the
        /// other thermal wrappers.
        /// </summary>
        [DllImport("GDICpp.dll", EntryPoint = "DrawLineThermal", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void DrawLineThermalDll(int nID, IntPtr puchMono, int nWidth, int nStride, int nHeight, float fCenX, float fCenY, float fOuterSize, float fInnerSize, float fSpokeGapSize, int nVal);

        /// <summary>
        /// Argument order is the centre, then outer width, outer height and fLineWidth, then the
        /// gap angle, spoke count and spoke gap shared with the other thermal externs.
        /// </summary>
        [DllImport("GDICpp.dll", EntryPoint = "DrawOvalThermal", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void DrawOvalThermalDll(int nID, IntPtr puchMono, int nWidth, int nStride, int nHeight, float fCenX, float fCenY, float fOuterWidth, float fOuterHeight, float fLineWidth, float fGapAngle, int nSpokeNumber, float fSpokeGapSize, int nVal);

        /// <summary>
        /// MarshalAs(I1) sends bRoundEP as a single byte holding 0 or 1 instead of the default
        /// four-byte Win32 BOOL. The export must therefore declare a one-byte type in that slot.
        /// Without the attribute the marshaled width would change and nVal would no longer line up.
        /// </summary>
        [DllImport("GDICpp.dll", EntryPoint = "DrawOblongThermal", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void DrawOblongThermalDll(int nID, IntPtr puchMono, int nWidth, int nStride, int nHeight, float fCenX, float fCenY, float fOuterWidth, float fOuterHeight, float fLineWidth, float fGapAngle, int nSpokeNumber, float fSpokeGapSize, [MarshalAs(UnmanagedType.I1)] bool bRoundEP, int nVal);

        /// <summary>
        /// Has the same parameter list as DrawRoundThermalSquaredDll further down; only the export
        /// name differs. Calling one in place of the other compiles without complaint and simply
        /// runs the other native routine.
        /// </summary>
        [DllImport("GDICpp.dll", EntryPoint = "DrawRoundThermalRounded", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void DrawRoundThermalRoundedDll(int nID, IntPtr puchMono, int nWidth, int nStride, int nHeight, float fCenX, float fCenY, float fOuterDiameter, float fInnerDiameter, float fGapAngle, int nSpokeNumber, float fSpokeGapSize, int nVal);
        
        /// <summary>
        /// Adds fCornerRadius and an int nWhichCorners after the spoke arguments. nWhichCorners is
        /// passed as a plain int, so which values it accepts is decided on the native side alone.
        /// </summary>
        [DllImport("GDICpp.dll", EntryPoint = "DrawRoundedRectangleThermal", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void DrawRoundedRectangleThermalDll(int nID, IntPtr puchMono, int nWidth, int nStride, int nHeight, float fCenX, float fCenY, float fOuterWidth, float fOuterHeight, float fLineWidth, float fGapAngle, int nSpokeNumber, float fSpokeGapSize, float fCornerRadius, int nWhichCorners, int nVal);
        
        /// <summary>
        /// A single fOuterSize and an fInnerSize replace the width, height and line width of the
        /// rounded-rectangle thermal, while fCornerRadius and nWhichCorners keep the same trailing
        /// position before nVal.
        /// </summary>
        [DllImport("GDICpp.dll", EntryPoint = "DrawRoundedSquareThermal", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void DrawRoundedSquareThermalDll(int nID, IntPtr puchMono, int nWidth, int nStride, int nHeight, float fCenX, float fCenY, float fOuterSize, float fInnerSize, float fGapAngle, int nSpokeNumber, float fSpokeGapSize, float fCornerRadius, int nWhichCorners, int nVal);

        /// <summary>
        /// Reached from two wrappers: DrawRoundThermalSquared and the Bitmap overload named
        /// DrawRoundThermal. A change to this signature therefore means updating both of them.
        /// </summary>
        [DllImport("GDICpp.dll", EntryPoint = "DrawRoundThermalSquared", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void DrawRoundThermalSquaredDll(int nID, IntPtr puchMono, int nWidth, int nStride, int nHeight, float fCenX, float fCenY, float fOuterDiameter, float fInnerDiameter, float fGapAngle, int nSpokeNumber, float fSpokeGapSize, int nVal);
        
        /// <summary>
        /// nRingNum sits between fRingGap and fLineWidth. P/Invoke binds arguments by position, so
        /// if either side reorders these, the int and float values are read in the wrong slots
        /// without any compile-time or marshaling error.
        /// </summary>
        [DllImport("GDICpp.dll", EntryPoint = "DrawMoire", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void DrawMoireDll(int nID, IntPtr puchMono, int nWidth, int nStride, int nHeight, float fCenX, float fCenY, float fRingWidth, float fRingGap, int nRingNum, float fLineWidth, float fLineLength, float fLineAngle, int nVal);

        /// <summary>
        /// Takes two counts, nRowNum then nColNum, after the four length and gap floats, with
        /// fCornerRadius last before nVal.
        /// </summary>
        [DllImport("GDICpp.dll", EntryPoint = "DrawDPack", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void DrawDPackDll(int nID, IntPtr puchMono, int nWidth, int nStride, int nHeight, float fCenX, float fCenY, float fHerLength, float fVerLength, float fHerGap, float fVerGap, int nRowNum, int nColNum, float fCornerRadius, int nVal);

        /// <summary>
        /// Four floats follow the centre: width, height, relief and corner radius. Their order must
        /// match the export exactly, because values are matched by position and not by name.
        /// </summary>
        [DllImport("GDICpp.dll", EntryPoint = "DrawDShape", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void DrawDShapeDll(int nID, IntPtr puchMono, int nWidth, int nStride, int nHeight, float fCenX, float fCenY, float fWidth, float fHeight, float fRelief, float fCornerRadius, int nVal);
        
        /// <summary>
        /// The shortest signature here: only the centre and two diameters come before nVal. The
        /// EntryPoint string is looked up as written, so its spelling must match the DLL's export
        /// name exactly.
        /// </summary>
        [DllImport("GDICpp.dll", EntryPoint = "DrawSqureRoundDonut", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void DrawSqureRoundDonutDll(int nID, IntPtr puchMono, int nWidth, int nStride, int nHeight, float fCenX, float fCenY, float fOuterDiameter, float fInnerDiameter, int nVal);

        /// <summary>
        /// Same as the donut above with fCornerRadius and nWhichCorners added, in that order,
        /// before nVal.
        /// </summary>
        [DllImport("GDICpp.dll", EntryPoint = "DrawRoundedSqureDonut", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void DrawRoundedSqureDonutDll(int nID, IntPtr puchMono, int nWidth, int nStride, int nHeight, float fCenX, float fCenY, float fOuterDiameter, float fInnerDiameter, float fCornerRadius, int nWhichCorners, int nVal);
        
        /// <summary>
        /// Describes the ring by outer width, outer height and fLineWidth instead of an inner size,
        /// followed by the same corner pair as the rounded donut.
        /// </summary>
        [DllImport("GDICpp.dll", EntryPoint = "DrawRoundedRectangleDonut", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void DrawRoundedRectangleDonutDll(int nID, IntPtr puchMono, int nWidth, int nStride, int nHeight, float fCenX, float fCenY, float fOuterWidth, float fOuterHeight, float fLineWidth, float fCornerRadius, int nWhichCorners, int nVal);
        
        /// <summary>
        /// Ring given by outer width, outer height and fLineWidth, with no corner arguments.
        /// </summary>
        [DllImport("GDICpp.dll", EntryPoint = "DrawOvalDonut", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void DrawOvalDonutDll(int nID, IntPtr puchMono, int nWidth, int nStride, int nHeight, float fCenX, float fCenY, float fOuterWidth, float fOuterHeight, float fLineWidth, int nVal);

        /// <summary>
        /// The vertical hexagon, the horizontal hexagon and the octagon below share one layout:
        /// centre, width, height, fCornerSize, nVal. Only the export differs, so picking the wrong
        /// wrapper among the three gives no type error.
        /// </summary>
        [DllImport("GDICpp.dll", EntryPoint = "DrawVerticallHexagon", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void DrawVerticallHexagonDll(int nID, IntPtr puchMono, int nWidth, int nStride, int nHeight, float fCenX, float fCenY, float fWidth, float fHeight, float fCornerSize, int nVal);

        /// <summary>
        /// Identical parameter list to the vertical hexagon extern above; only the export name
        /// differs.
        /// </summary>
        [DllImport("GDICpp.dll", EntryPoint = "DrawHorizontalHexagon", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void DrawHorizontalHexagonDll(int nID, IntPtr puchMono, int nWidth, int nStride, int nHeight, float fCenX, float fCenY, float fWidth, float fHeight, float fCornerSize, int nVal);
        
        [DllImport("GDICpp.dll", EntryPoint = "DrawOctagon", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void DrawOctagonDll(int nID, IntPtr puchMono, int nWidth, int nStride, int nHeight, float fCenX, float fCenY, float fWidth, float fHeight, float fCornerSize, int nVal);
        
        /// <summary>
        /// Two line widths and one cross point come before the one-byte bRoundEP. Here the flag
        /// sits ahead of fCornerRadius, whereas in the oblong thermal it comes right before nVal.
        /// </summary>
        [DllImport("GDICpp.dll", EntryPoint = "DrawDogbone", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void DrawDogboneDll(int nID, IntPtr puchMono, int nWidth, int nStride, int nHeight, float fCenX, float fCenY, float fWidth, float fHeight, float fLineWidthHer, float fLineWidthVer, float fHorizontalCrossPoint, [MarshalAs(UnmanagedType.I1)] bool bRoundEP, float fCornerRadius, int nVal);

        /// <summary>
        /// Like the dogbone extern but with a second cross point, fVertitalCrossPoint, placed
        /// before bRoundEP. The bool is again marshaled as one byte.
        /// </summary>
        [DllImport("GDICpp.dll", EntryPoint = "DrawCross", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void DrawCrossDll(int nID, IntPtr puchMono, int nWidth, int nStride, int nHeight, float fCenX, float fCenY, float fWidth, float fHeight, float fLineWidthHer, float fLineWidthVer, float fHorizontalCrossPoint, float fVertitalCrossPoint, [MarshalAs(UnmanagedType.I1)] bool bRoundEP, float fCornerRadius, int nVal);

        /// <summary>
        /// Takes fMiddleCurveSize and then fCornerRadius after the width and height.
        /// </summary>
        [DllImport("GDICpp.dll", EntryPoint = "DrawRadiusedInvertedHomePlate", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void DrawRadiusedInvertedHomePlateDll(int nID, IntPtr puchMono, int nWidth, int nStride, int nHeight, float fCenX, float fCenY, float fWidth, float fHeight, float fMiddleCurveSize, float fCornerRadius, int nVal);

        /// <summary>
        /// Carries separate horizontal and vertical cut sizes, then two radii, acute first and
        /// obtuse second. The other two home-plate externs take a single cut size in that slot.
        /// </summary>
        [DllImport("GDICpp.dll", EntryPoint = "DrawFlatHomePlate", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void DrawFlatHomePlateDll(int nID, IntPtr puchMono, int nWidth, int nStride, int nHeight, float fCenX, float fCenY, float fWidth, float fHeight, float fCutSizeHer, float fCutSizeVer, float fCornerRadiusAcute, float fCornerRadiusObtuse, int nVal);
        
        /// <summary>
        /// DrawHomePlateDll and DrawInvertedHomePlateDll have identical parameter lists, so which
        /// shape is drawn depends only on the export that is named.
        /// </summary>
        [DllImport("GDICpp.dll", EntryPoint = "DrawHomePlate", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void DrawHomePlateDll(int nID, IntPtr puchMono, int nWidth, int nStride, int nHeight, float fCenX, float fCenY, float fWidth, float fHeight, float fCutSize, float fCornerRadiusAcute, float fCornerRadiusObtuse, int nVal);
        
        [DllImport("GDICpp.dll", EntryPoint = "DrawInvertedHomePlate", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void DrawInvertedHomePlateDll(int nID, IntPtr puchMono, int nWidth, int nStride, int nHeight, float fCenX, float fCenY, float fWidth, float fHeight, float fCutSize, float fCornerRadiusAcute, float fCornerRadiusObtuse, int nVal);
        
        /// <summary>
        /// DrawRoundedRectangleDll and DrawChamferedRectangleDll take the same arguments: a single
        /// fCornerRadius plus nWhichCorners. The chamfered export also receives its corner size
        /// through the parameter named fCornerRadius.
        /// </summary>
        [DllImport("GDICpp.dll", EntryPoint = "DrawRoundedRectangle", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void DrawRoundedRectangleDll(int nID, IntPtr puchMono, int nWidth, int nStride, int nHeight, float fCenX, float fCenY, float fWidth, float fHeight, float fCornerRadius, int nWhichCorners, int nVal);
        
        [DllImport("GDICpp.dll", EntryPoint = "DrawChamferedRectangle", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void DrawChamferedRectangleDll(int nID, IntPtr puchMono, int nWidth, int nStride, int nHeight, float fCenX, float fCenY, float fWidth, float fHeight, float fCornerRadius, int nWhichCorners, int nVal);


        /// <summary>
        /// Raw-buffer form, and it makes no checks. Width, Stride and Height are forwarded as
        /// given, so they must describe the memory behind Gray8, and that memory must stay valid
        /// and unmoved for the whole call. A managed byte[] must be pinned first, for example with
        /// fixed or a pinned GCHandle, before its address is passed here.
        /// </summary>
        public static void DrawSquareRoundThermal(int EnvID, IntPtr Gray8, int Width, int Stride, int Height, float CenX, float CenY, float OuterSize, float InnerDiameter, float GapAngle, int SpokeNumber, float SpokeGapSize, int Val) 
        { 
            // Forwards the arguments in the same order; only the names lose the native n and f
            // prefixes.
            DrawSquareRoundThermalDll(EnvID, Gray8, Width, Stride, Height, CenX, CenY, OuterSize, InnerDiameter, GapAngle, SpokeNumber, SpokeGapSize, Val); 
        }
        
        /// <summary>
        /// Bitmap form: locks the whole image, lets the native routine work on the locked pixels in
        /// place, then unlocks so the changes land in the Bitmap. A null Gray8 throws
        /// NullReferenceException at the PixelFormat read. If the Bitmap is already locked,
        /// LockBits throws before anything is drawn.
        /// </summary>
        public static void DrawSquareRoundThermal(int EnvID, Bitmap Gray8, float CenX, float CenY, float OuterSize, float InnerDiameter, float GapAngle, int SpokeNumber, float SpokeGapSize, int Val)
        {
            // Accepts only 8-bit indexed bitmaps, one byte per pixel. Any other format returns
            // here with no drawing and no error, so a 24bpp or 32bpp image comes back unchanged.
            // In this format each stored byte is a palette index, so how the result looks depends
            // on the bitmap's palette.
            if (Gray8.PixelFormat != PixelFormat.Format8bppIndexed) return;
            // Locking the full rectangle with ReadWrite exposes the current pixels to native code
            // and copies any writes back on unlock. Passing the bitmap's own PixelFormat avoids a
            // conversion. For a 101 × 50 image the rectangle is (0, 0, 101, 50) and Stride comes
            // back as 104, because GDI+ pads each row to a multiple of four bytes; pixel (x, y) is
            // then at Scan0 + y × 104 + x.
            BitmapData DestData = Gray8.LockBits(new Rectangle(0, 0, Gray8.Width, Gray8.Height), ImageLockMode.ReadWrite, Gray8.PixelFormat);
            // Width, Stride and Height come from the BitmapData, not from the caller, so they
            // describe exactly the buffer that was locked.
            DrawSquareRoundThermalDll(EnvID, DestData.Scan0, DestData.Width, DestData.Stride, DestData.Height, CenX, CenY, OuterSize, InnerDiameter, GapAngle, SpokeNumber, SpokeGapSize, Val);
            // Must come after the native call. Until UnlockBits runs, the drawn bytes may not be
            // in the Bitmap, and any further LockBits on it fails.
            Gray8.UnlockBits(DestData);
        }
        
        /// <summary>
        /// Raw-buffer form of the routine whose Bitmap form is the overload named DrawRoundThermal
        /// below; both reach DrawRoundThermalSquaredDll.
        /// </summary>
        public static void DrawRoundThermalSquared(int EnvID, IntPtr Gray8, int Width, int Stride, int Height, float CenX, float CenY, float OuterDiameter, float InnerDiameter, float GapAngle, int SpokeNumber, float SpokeGapSize, int Val) 
        { 
            DrawRoundThermalSquaredDll(EnvID, Gray8, Width, Stride, Height, CenX, CenY, OuterDiameter, InnerDiameter, GapAngle, SpokeNumber, SpokeGapSize, Val); 
        }
        
        /// <summary>
        /// This Bitmap overload forwards to DrawRoundThermalSquaredDll, the same export used by
        /// DrawRoundThermalSquared, so its output follows that routine. The Bitmap entry to
        /// DrawRoundThermalRoundedDll is the DrawRoundThermalRounded overload further down.
        /// </summary>
        public static void DrawRoundThermal(int EnvID, Bitmap Gray8, float CenX, float CenY, float OuterDiameter, float InnerDiameter, float GapAngle, int SpokeNumber, float SpokeGapSize, int Val)
        {
            if (Gray8.PixelFormat != PixelFormat.Format8bppIndexed) return;
            BitmapData DestData = Gray8.LockBits(new Rectangle(0, 0, Gray8.Width, Gray8.Height), ImageLockMode.ReadWrite, Gray8.PixelFormat);
            // Scan0 is the address of the first locked row. The diameters, gap angle and spoke
            // values follow unchanged.
            DrawRoundThermalSquaredDll(EnvID, DestData.Scan0, DestData.Width, DestData.Stride, DestData.Height, CenX, CenY, OuterDiameter, InnerDiameter, GapAngle, SpokeNumber, SpokeGapSize, Val);
            Gray8.UnlockBits(DestData);
        }

        /// <summary>
        /// Same pass-through as DrawSquareRoundThermal, with InnerSize in the place of
        /// InnerDiameter.
        /// </summary>
        public static void DrawSquareThermal(int EnvID, IntPtr Gray8, int Width, int Stride, int Height, float CenX, float CenY, float OuterSize, float InnerSize, float GapAngle, int SpokeNumber, float SpokeGapSize, int Val) 
        {
            DrawSquareThermalDll(EnvID, Gray8, Width, Stride, Height, CenX, CenY, OuterSize, InnerSize, GapAngle, SpokeNumber, SpokeGapSize, Val); 
        }
        
        /// <summary>
        /// Follows the same check, lock, draw and unlock sequence as the other Bitmap overloads,
        /// with OuterSize and InnerSize forwarded as given.
        /// </summary>
        public static void DrawSquareThermal(int EnvID, Bitmap Gray8, float CenX, float CenY, float OuterSize, float InnerSize, float GapAngle, int SpokeNumber, float SpokeGapSize, int Val)
        {
            if (Gray8.PixelFormat != PixelFormat.Format8bppIndexed) return;
            BitmapData DestData = Gray8.LockBits(new Rectangle(0, 0, Gray8.Width, Gray8.Height), ImageLockMode.ReadWrite, Gray8.PixelFormat);
            DrawSquareThermalDll(EnvID, DestData.Scan0, DestData.Width, DestData.Stride, DestData.Height, CenX, CenY, OuterSize, InnerSize, GapAngle, SpokeNumber, SpokeGapSize, Val);
            Gray8.UnlockBits(DestData);
        }
        
        /// <summary>
        /// Written on one line but behaves like the other raw-buffer forms: a direct pass-through
        /// with no checks.
        /// </summary>
        public static void DrawRectangularThermal(int EnvID, IntPtr Gray8, int Width, int Stride, int Height, float CenX, float CenY, float OuterWidth, float OuterHeight, float AirGap, float GapAngle, int SpokeNumber, float SpokeGapSize, int Val) { DrawRectangularThermalDll(EnvID, Gray8, Width, Stride, Height, CenX, CenY, OuterWidth, OuterHeight, AirGap, GapAngle, SpokeNumber, SpokeGapSize, Val); }
        
        /// <summary>
        /// AirGap sits between OuterHeight and GapAngle in the forwarded list, as in the extern.
        /// </summary>
        public static void DrawRectangularThermal(int EnvID, Bitmap Gray8, float CenX, float CenY, float OuterWidth, float OuterHeight, float AirGap, float GapAngle, int SpokeNumber, float SpokeGapSize, int Val)
        {
            if (Gray8.PixelFormat != PixelFormat.Format8bppIndexed) return;
            BitmapData DestData = Gray8.LockBits(new Rectangle(0, 0, Gray8.Width, Gray8.Height), ImageLockMode.ReadWrite, Gray8.PixelFormat);
            DrawRectangularThermalDll(EnvID, DestData.Scan0, DestData.Width, DestData.Stride, DestData.Height, CenX, CenY, OuterWidth, OuterHeight, AirGap, GapAngle, SpokeNumber, SpokeGapSize, Val);
            Gray8.UnlockBits(DestData);
        }

        /// <summary>
        /// Has no GapAngle or SpokeNumber, so the list goes straight from InnerSize to SpokeGapSize
        /// and then Val.
        /// </summary>
        public static void DrawLineThermal(int EnvID, IntPtr Gray8, int Width, int Stride, int Height, float CenX, float CenY, float OuterSize, float InnerSize, float SpokeGapSize, int Val) 
        { 
            DrawLineThermalDll(EnvID, Gray8, Width, Stride, Height, CenX, CenY, OuterSize, InnerSize, SpokeGapSize, Val); 
        }

        /// <summary>
        /// Locks and forwards like the other Bitmap forms. Because the native signature lacks spoke
        /// count and gap angle, only the two sizes and SpokeGapSize shape the call.
        /// </summary>
        public static void DrawLineThermal(int EnvID, Bitmap Gray8, float CenX, float CenY, float OuterSize, float InnerSize, float SpokeGapSize, int Val)
        {
            if (Gray8.PixelFormat != PixelFormat.Format8bppIndexed) return;
            BitmapData DestData = Gray8.LockBits(new Rectangle(0, 0, Gray8.Width, Gray8.Height), ImageLockMode.ReadWrite, Gray8.PixelFormat);
            DrawLineThermalDll(EnvID, DestData.Scan0, DestData.Width, DestData.Stride, DestData.Height, CenX, CenY, OuterSize, InnerSize,  SpokeGapSize, Val);
            Gray8.UnlockBits(DestData);
        }

        /// <summary>
        /// OuterWidth and OuterHeight are the shape's size; the Width and Height earlier in the
        /// list describe the buffer.
        /// </summary>
        public static void DrawOvalThermal(int EnvID, IntPtr Gray8, int Width, int Stride, int Height, float CenX, float CenY, float OuterWidth, float OuterHeight, float LineWidth, float GapAngle, int SpokeNumber, float SpokeGapSize, int Val) 
        { 
            DrawOvalThermalDll(EnvID, Gray8, Width, Stride, Height, CenX, CenY, OuterWidth, OuterHeight, LineWidth, GapAngle, SpokeNumber, SpokeGapSize, Val); 
        }

        /// <summary>
        /// LineWidth is forwarded between the outer size and the gap angle, in the extern's order.
        /// </summary>
        public static void DrawOvalThermal(int EnvID, Bitmap Gray8, float CenX, float CenY, float OuterWidth, float OuterHeight, float LineWidth, float GapAngle, int SpokeNumber, float SpokeGapSize, int Val)
        {
            if (Gray8.PixelFormat != PixelFormat.Format8bppIndexed) return;
            BitmapData DestData = Gray8.LockBits(new Rectangle(0, 0, Gray8.Width, Gray8.Height), ImageLockMode.ReadWrite, Gray8.PixelFormat);
            DrawOvalThermalDll(EnvID, DestData.Scan0, DestData.Width, DestData.Stride, DestData.Height, CenX, CenY, OuterWidth, OuterHeight, LineWidth, GapAngle, SpokeNumber, SpokeGapSize, Val);
            Gray8.UnlockBits(DestData);
        }

        /// <summary>
        /// RoundEP is an ordinary managed bool here; the extern's MarshalAs turns it into a single
        /// byte on the way to native code.
        /// </summary>
        public static void DrawOblongThermal(int EnvID, IntPtr Gray8, int Width, int Stride, int Height, float CenX, float CenY, float OuterWidth, float OuterHeight, float LineWidth, float GapAngle, int SpokeNumber, float SpokeGapSize, bool RoundEP, int Val) 
        { 
            DrawOblongThermalDll(EnvID, Gray8, Width, Stride, Height, CenX, CenY, OuterWidth, OuterHeight, LineWidth, GapAngle, SpokeNumber, SpokeGapSize, RoundEP, Val); 
        }

        /// <summary>
        /// Same lock sequence as the others, with RoundEP forwarded just before Val.
        /// </summary>
        public static void DrawOblongThermal(int EnvID, Bitmap Gray8, float CenX, float CenY, float OuterWidth, float OuterHeight, float LineWidth, float GapAngle, int SpokeNumber, float SpokeGapSize, bool RoundEP, int Val)
        {
            if (Gray8.PixelFormat != PixelFormat.Format8bppIndexed) return;
            BitmapData DestData = Gray8.LockBits(new Rectangle(0, 0, Gray8.Width, Gray8.Height), ImageLockMode.ReadWrite, Gray8.PixelFormat);
            DrawOblongThermalDll(EnvID, DestData.Scan0, DestData.Width, DestData.Stride, DestData.Height, CenX, CenY, OuterWidth, OuterHeight, LineWidth, GapAngle, SpokeNumber, SpokeGapSize, RoundEP, Val);
            Gray8.UnlockBits(DestData);
        }

        /// <summary>
        /// Raw-buffer pass-through to DrawRoundThermalRoundedDll.
        /// </summary>
        public static void DrawRoundThermalRounded(int EnvID, IntPtr Gray8, int Width, int Stride, int Height, float CenX, float CenY, float OuterDiameter, float InnerDiameter, float GapAngle, int SpokeNumber, float SpokeGapSize, int Val) 
        { 
            DrawRoundThermalRoundedDll(EnvID, Gray8, Width, Stride, Height, CenX, CenY, OuterDiameter, InnerDiameter, GapAngle, SpokeNumber, SpokeGapSize, Val); 
        }

        /// <summary>
        /// The only Bitmap overload that reaches DrawRoundThermalRoundedDll. The DrawRoundThermal
        /// overload above goes to the squared export instead.
        /// </summary>
        public static void DrawRoundThermalRounded(int EnvID, Bitmap Gray8, float CenX, float CenY, float OuterDiameter, float InnerDiameter, float GapAngle, int SpokeNumber, float SpokeGapSize, int Val)
        {
            if (Gray8.PixelFormat != PixelFormat.Format8bppIndexed) return;
            BitmapData DestData = Gray8.LockBits(new Rectangle(0, 0, Gray8.Width, Gray8.Height), ImageLockMode.ReadWrite, Gray8.PixelFormat);
            DrawRoundThermalRoundedDll(EnvID, DestData.Scan0, DestData.Width, DestData.Stride, DestData.Height, CenX, CenY, OuterDiameter, InnerDiameter, GapAngle, SpokeNumber, SpokeGapSize, Val);
            Gray8.UnlockBits(DestData);
        }

        /// <summary>
        /// WhichCorners is forwarded as an int with no range check, right after CornerRadius.
        /// </summary>
        public static void DrawRoundedRectangleThermal(int EnvID, IntPtr Gray8, int Width, int Stride, int Height, float CenX, float CenY, float OuterWidth, float OuterHeight, float LineWidth, float GapAngle, int SpokeNumber, float SpokeGapSize, float CornerRadius, int WhichCorners, int Val) 
        { 
            DrawRoundedRectangleThermalDll(EnvID, Gray8, Width, Stride, Height, CenX, CenY, OuterWidth, OuterHeight, LineWidth, GapAngle, SpokeNumber, SpokeGapSize, CornerRadius, WhichCorners, Val); 
        }

        /// <summary>
        /// Locks the bitmap and forwards the line width, spoke arguments and corner pair unchanged.
        /// </summary>
        public static void DrawRoundedRectangleThermal(int EnvID, Bitmap Gray8, float CenX, float CenY, float OuterWidth, float OuterHeight, float LineWidth, float GapAngle, int SpokeNumber, float SpokeGapSize, float CornerRadius, int WhichCorners, int Val)
        {
            if (Gray8.PixelFormat != PixelFormat.Format8bppIndexed) return;
            BitmapData DestData = Gray8.LockBits(new Rectangle(0, 0, Gray8.Width, Gray8.Height), ImageLockMode.ReadWrite, Gray8.PixelFormat);
            DrawRoundedRectangleThermalDll(EnvID, DestData.Scan0, DestData.Width, DestData.Stride, DestData.Height, CenX, CenY, OuterWidth, OuterHeight, LineWidth, GapAngle, SpokeNumber, SpokeGapSize, CornerRadius, WhichCorners, Val);
            Gray8.UnlockBits(DestData);
        }
        
        /// <summary>
        /// Like the rounded-rectangle thermal, but with one OuterSize and an InnerSize in place of
        /// width, height and line width.
        /// </summary>
        public static void DrawRoundedSquareThermal(int EnvID, IntPtr Gray8, int Width, int Stride, int Height, float CenX, float CenY, float OuterSize, float InnerSize, float GapAngle, int SpokeNumber, float SpokeGapSize, float CornerRadius, int WhichCorners, int Val) 
        { 
            DrawRoundedSquareThermalDll(EnvID, Gray8, Width, Stride, Height, CenX, CenY, OuterSize, InnerSize, GapAngle, SpokeNumber, SpokeGapSize, CornerRadius, WhichCorners, Val); 
        }
        
        /// <summary>
        /// Same check, lock, draw and unlock pattern; CornerRadius and WhichCorners trail the spoke
        /// arguments.
        /// </summary>
        public static void DrawRoundedSquareThermal(int EnvID, Bitmap Gray8, float CenX, float CenY, float OuterSize, float InnerSize, float GapAngle, int SpokeNumber, float SpokeGapSize, float CornerRadius, int WhichCorners, int Val)
        {
            if (Gray8.PixelFormat != PixelFormat.Format8bppIndexed) return;
            BitmapData DestData = Gray8.LockBits(new Rectangle(0, 0, Gray8.Width, Gray8.Height), ImageLockMode.ReadWrite, Gray8.PixelFormat);
            DrawRoundedSquareThermalDll(EnvID, DestData.Scan0, DestData.Width, DestData.Stride, DestData.Height, CenX, CenY, OuterSize, InnerSize, GapAngle, SpokeNumber, SpokeGapSize, CornerRadius, WhichCorners, Val);
            Gray8.UnlockBits(DestData);
        }

        /// <summary>
        /// RingNum is an int between the ring and line floats. An int passed by mistake into one of
        /// the float slots still compiles, because C# converts int to float implicitly.
        /// </summary>
        public static void DrawMoire(int EnvID, IntPtr Gray8, int Width, int Stride, int Height, float CenX, float CenY, float RingWidth, float RingGap, int RingNum, float LineWidth, float LineLength, float LineAngle, int Val) 
        { 
            DrawMoireDll(EnvID, Gray8, Width, Stride, Height, CenX, CenY, RingWidth, RingGap, RingNum, LineWidth, LineLength, LineAngle, Val); 
        }

        /// <summary>
        /// Forwards all ring and line arguments unchanged; there is no check that RingNum is
        /// positive.
        /// </summary>
        public static void DrawMoire(int EnvID, Bitmap Gray8, float CenX, float CenY, float RingWidth, float RingGap, int RingNum, float LineWidth, float LineLength, float LineAngle, int Val)
        {
            if (Gray8.PixelFormat != PixelFormat.Format8bppIndexed) return;
            BitmapData DestData = Gray8.LockBits(new Rectangle(0, 0, Gray8.Width, Gray8.Height), ImageLockMode.ReadWrite, Gray8.PixelFormat);
            DrawMoireDll(EnvID, DestData.Scan0, DestData.Width, DestData.Stride, DestData.Height, CenX, CenY, RingWidth, RingGap, RingNum, LineWidth, LineLength, LineAngle, Val);
            Gray8.UnlockBits(DestData);
        }

        /// <summary>
        /// The corner radius parameter keeps the native name fCornerRadius, unlike the other
        /// wrapper parameters.
        /// </summary>
        public static void DrawDPack(int EnvID, IntPtr Gray8, int Width, int Stride, int Height, float CenX, float CenY, float HerLength, float VerLength, float HerGap, float VerGap, int RowNum, int ColNum, float fCornerRadius, int Val) 
        { 
            DrawDPackDll(EnvID, Gray8, Width, Stride, Height, CenX, CenY, HerLength, VerLength, HerGap, VerGap, RowNum, ColNum, fCornerRadius, Val); 
        }

        /// <summary>
        /// RowNum and ColNum are forwarded in that order; a caller who swaps them gets no error,
        /// just a different grid.
        /// </summary>
        public static void DrawDPack(int EnvID, Bitmap Gray8, float CenX, float CenY, float HerLength, float VerLength, float HerGap, float VerGap, int RowNum, int ColNum, float fCornerRadius, int Val)
        {
            if (Gray8.PixelFormat != PixelFormat.Format8bppIndexed) return;
            BitmapData DestData = Gray8.LockBits(new Rectangle(0, 0, Gray8.Width, Gray8.Height), ImageLockMode.ReadWrite, Gray8.PixelFormat);
            DrawDPackDll(EnvID, DestData.Scan0, DestData.Width, DestData.Stride, DestData.Height, CenX, CenY, HerLength, VerLength, HerGap, VerGap, RowNum, ColNum, fCornerRadius, Val);
            Gray8.UnlockBits(DestData);
        }

        /// <summary>
        /// ShapeWidth and ShapeHeight stand for the native fWidth and fHeight, so they don't
        /// collide with the buffer's own Width and Height parameters.
        /// </summary>
        public static void DrawDShape(int EnvID, IntPtr Gray8, int Width, int Stride, int Height, float CenX, float CenY, float ShapeWidth, float ShapeHeight, float Relief, float CornerRadius, int Val) 
        { 
            DrawDShapeDll(EnvID, Gray8, Width, Stride, Height, CenX, CenY, ShapeWidth, ShapeHeight, Relief, CornerRadius, Val); 
        }

        /// <summary>
        /// The Bitmap form has no buffer Width or Height parameters, but it keeps the ShapeWidth
        /// and ShapeHeight names of the raw-buffer form.
        /// </summary>
        public static void DrawDShape(int EnvID, Bitmap Gray8, float CenX, float CenY, float ShapeWidth, float ShapeHeight, float Relief, float CornerRadius, int Val)
        {
            if (Gray8.PixelFormat != PixelFormat.Format8bppIndexed) return;
            BitmapData DestData = Gray8.LockBits(new Rectangle(0, 0, Gray8.Width, Gray8.Height), ImageLockMode.ReadWrite, Gray8.PixelFormat);
            DrawDShapeDll(EnvID, DestData.Scan0, DestData.Width, DestData.Stride, DestData.Height, CenX, CenY, ShapeWidth, ShapeHeight, Relief, CornerRadius, Val);
            Gray8.UnlockBits(DestData);
        }

        /// <summary>
        /// Forwards only the centre, the two diameters and Val, the smallest argument set among
        /// these wrappers.
        /// </summary>
        public static void DrawSqureRoundDonut(int EnvID, IntPtr Gray8, int Width, int Stride, int Height, float CenX, float CenY, float OuterDiameter, float InnerDiameter, int Val) 
        {
            DrawSqureRoundDonutDll(EnvID, Gray8, Width, Stride, Height, CenX, CenY, OuterDiameter, InnerDiameter, Val);
        }
        
        /// <summary>
        /// Same lock sequence with the shortest forwarded list; nothing else about the bitmap is
        /// read beyond its format and size.
        /// </summary>
        public static void DrawSqureRoundDonut(int EnvID, Bitmap Gray8, float CenX, float CenY, float OuterDiameter, float InnerDiameter, int Val)
        {
            if (Gray8.PixelFormat != PixelFormat.Format8bppIndexed) return;
            BitmapData DestData = Gray8.LockBits(new Rectangle(0, 0, Gray8.Width, Gray8.Height), ImageLockMode.ReadWrite, Gray8.PixelFormat);
            DrawSqureRoundDonutDll(EnvID, DestData.Scan0, DestData.Width, DestData.Stride, DestData.Height, CenX, CenY, OuterDiameter, InnerDiameter, Val);
            Gray8.UnlockBits(DestData);
        }

        /// <summary>
        /// Adds CornerRadius and WhichCorners to the donut arguments, passed in that order.
        /// </summary>
        public static void DrawRoundedSqureDonut(int EnvID, IntPtr Gray8, int Width, int Stride, int Height, float CenX, float CenY, float OuterDiameter, float InnerDiameter, float CornerRadius, int WhichCorners, int Val) 
        { 
            DrawRoundedSqureDonutDll(EnvID, Gray8, Width, Stride, Height, CenX, CenY, OuterDiameter, InnerDiameter, CornerRadius, WhichCorners, Val); 
        }
        
        /// <summary>
        /// Locks the whole bitmap and forwards the diameters and corner pair unchanged.
        /// </summary>
        public static void DrawRoundedSqureDonut(int EnvID, Bitmap Gray8, float CenX, float CenY, float OuterDiameter, float InnerDiameter, float CornerRadius, int WhichCorners, int Val)
        {
            if (Gray8.PixelFormat != PixelFormat.Format8bppIndexed) return;
            BitmapData DestData = Gray8.LockBits(new Rectangle(0, 0, Gray8.Width, Gray8.Height), ImageLockMode.ReadWrite, Gray8.PixelFormat);
            DrawRoundedSqureDonutDll(EnvID, DestData.Scan0, DestData.Width, DestData.Stride, DestData.Height, CenX, CenY, OuterDiameter, InnerDiameter, CornerRadius, WhichCorners, Val);
            Gray8.UnlockBits(DestData);
        }

        /// <summary>
        /// The ring is described by outer width, outer height and LineWidth rather than by two
        /// diameters.
        /// </summary>
        public static void DrawRoundedRectangleDonut(int EnvID, IntPtr Gray8, int Width, int Stride, int Height, float CenX, float CenY, float OuterWidth, float OuterHeight, float LineWidth, float CornerRadius, int WhichCorners, int Val) 
        { 
            DrawRoundedRectangleDonutDll(EnvID, Gray8, Width, Stride, Height, CenX, CenY, OuterWidth, OuterHeight, LineWidth, CornerRadius, WhichCorners, Val); 
        }
        
        /// <summary>
        /// Same lock pattern; LineWidth precedes the corner pair in the forwarded list.
        /// </summary>
        public static void DrawRoundedRectangleDonut(int EnvID, Bitmap Gray8, float CenX, float CenY, float OuterWidth, float OuterHeight, float LineWidth, float CornerRadius, int WhichCorners, int Val)
        {
            if (Gray8.PixelFormat != PixelFormat.Format8bppIndexed) return;
            BitmapData DestData = Gray8.LockBits(new Rectangle(0, 0, Gray8.Width, Gray8.Height), ImageLockMode.ReadWrite, Gray8.PixelFormat);
            DrawRoundedRectangleDonutDll(EnvID, DestData.Scan0, DestData.Width, DestData.Stride, DestData.Height, CenX, CenY, OuterWidth, OuterHeight, LineWidth, CornerRadius, WhichCorners, Val);
            Gray8.UnlockBits(DestData);
        }

        /// <summary>
        /// Pass-through with the outer size and LineWidth only, and no corner arguments.
        /// </summary>
        public static void DrawOvalDonut(int EnvID, IntPtr Gray8, int Width, int Stride, int Height, float CenX, float CenY, float OuterWidth, float OuterHeight, float LineWidth, int Val) 
        { 
            DrawOvalDonutDll(EnvID, Gray8, Width, Stride, Height, CenX, CenY, OuterWidth, OuterHeight, LineWidth, Val); 
        }
        
        /// <summary>
        /// Locks, forwards the three shape floats and unlocks.
        /// </summary>
        public static void DrawOvalDonut(int EnvID, Bitmap Gray8, float CenX, float CenY, float OuterWidth, float OuterHeight, float LineWidth, int Val)
        {
            if (Gray8.PixelFormat != PixelFormat.Format8bppIndexed) return;
            BitmapData DestData = Gray8.LockBits(new Rectangle(0, 0, Gray8.Width, Gray8.Height), ImageLockMode.ReadWrite, Gray8.PixelFormat);
            DrawOvalDonutDll(EnvID, DestData.Scan0, DestData.Width, DestData.Stride, DestData.Height, CenX, CenY, OuterWidth, OuterHeight, LineWidth, Val);
            Gray8.UnlockBits(DestData);
        }

        /// <summary>
        /// HexagonWidth and HexagonHeight are the shape's size; the Width and Height before them
        /// describe the buffer.
        /// </summary>
        public static void DrawVerticallHexagon(int EnvID, IntPtr Gray8, int Width, int Stride, int Height, float CenX, float CenY, float HexagonWidth, float HexagonHeight, float CornerSize, int Val) 
        { 
            DrawVerticallHexagonDll(EnvID, Gray8, Width, Stride, Height, CenX, CenY, HexagonWidth, HexagonHeight, CornerSize, Val); 
        }
        
        /// <summary>
        /// Standard lock sequence; CornerSize is forwarded as the last float before Val.
        /// </summary>
        public static void DrawVerticallHexagon(int EnvID, Bitmap Gray8, float CenX, float CenY, float HexagonWidth, float HexagonHeight, float CornerSize, int Val)
        {
            if (Gray8.PixelFormat != PixelFormat.Format8bppIndexed) return;
            BitmapData DestData = Gray8.LockBits(new Rectangle(0, 0, Gray8.Width, Gray8.Height), ImageLockMode.ReadWrite, Gray8.PixelFormat);
            DrawVerticallHexagonDll(EnvID, DestData.Scan0, DestData.Width, DestData.Stride, DestData.Height, CenX, CenY, HexagonWidth, HexagonHeight, CornerSize, Val);
            Gray8.UnlockBits(DestData);
        }

        /// <summary>
        /// Same argument set as the vertical hexagon; only the export called differs.
        /// </summary>
        public static void DrawHorizontalHexagon(int EnvID, IntPtr Gray8, int Width, int Stride, int Height, float CenX, float CenY, float HexagonWidth, float HexagonHeight, float CornerSize, int Val) 
        { 
            DrawHorizontalHexagonDll(EnvID, Gray8, Width, Stride, Height, CenX, CenY, HexagonWidth, HexagonHeight, CornerSize, Val); 
        }
        
        /// <summary>
        /// Mirrors the vertical hexagon Bitmap overload except for the export it reaches.
        /// </summary>
        public static void DrawHorizontalHexagon(int EnvID, Bitmap Gray8, float CenX, float CenY, float HexagonWidth, float HexagonHeight, float CornerSize, int Val)
        {
            if (Gray8.PixelFormat != PixelFormat.Format8bppIndexed) return;
            BitmapData DestData = Gray8.LockBits(new Rectangle(0, 0, Gray8.Width, Gray8.Height), ImageLockMode.ReadWrite, Gray8.PixelFormat);
            DrawHorizontalHexagonDll(EnvID, DestData.Scan0, DestData.Width, DestData.Stride, DestData.Height, CenX, CenY, HexagonWidth, HexagonHeight, CornerSize, Val);
            Gray8.UnlockBits(DestData);
        }

        /// <summary>
        /// OctWidth and OctHeight are the shape's size, kept apart from the buffer's Width and
        /// Height.
        /// </summary>
        public static void DrawOctagon(int EnvID, IntPtr Gray8, int Width, int Stride, int Height, float CenX, float CenY, float OctWidth, float OctHeight, float CornerSize, int Val) 
        { 
            DrawOctagonDll(EnvID, Gray8, Width, Stride, Height, CenX, CenY, OctWidth, OctHeight, CornerSize, Val); 
        }

        /// <summary>
        /// Same lock sequence; forwards the octagon size and CornerSize unchanged.
        /// </summary>
        public static void DrawOctagon(int EnvID, Bitmap Gray8, float CenX, float CenY, float OctWidth, float OctHeight, float CornerSize, int Val)
        {
            if (Gray8.PixelFormat != PixelFormat.Format8bppIndexed) return;
            BitmapData DestData = Gray8.LockBits(new Rectangle(0, 0, Gray8.Width, Gray8.Height), ImageLockMode.ReadWrite, Gray8.PixelFormat);
            DrawOctagonDll(EnvID, DestData.Scan0, DestData.Width, DestData.Stride, DestData.Height, CenX, CenY, OctWidth, OctHeight, CornerSize, Val);
            Gray8.UnlockBits(DestData);
        }

        /// <summary>
        /// OuterWidth and OuterHeight map to the native fWidth and fHeight. RoundEP stays ahead of
        /// CornerRadius, as in the extern.
        /// </summary>
        public static void DrawDogbone(int EnvID, IntPtr Gray8, int Width, int Stride, int Height, float CenX, float CenY, float OuterWidth, float OuterHeight, float LineWidthHer, float LineWidthVer, float HorizontalCrossPoint, bool RoundEP, float CornerRadius, int Val) 
        { 
            DrawDogboneDll(EnvID, Gray8, Width, Stride, Height, CenX, CenY, OuterWidth, OuterHeight, LineWidthHer, LineWidthVer, HorizontalCrossPoint, RoundEP, CornerRadius, Val); 
        }

        /// <summary>
        /// Locks the bitmap and forwards both line widths, the single cross point, RoundEP and
        /// CornerRadius in extern order.
        /// </summary>
        public static void DrawDogbone(int EnvID, Bitmap Gray8, float CenX, float CenY, float OuterWidth, float OuterHeight, float LineWidthHer, float LineWidthVer, float HorizontalCrossPoint, bool RoundEP, float CornerRadius, int Val)
        {
            if (Gray8.PixelFormat != PixelFormat.Format8bppIndexed) return;
            BitmapData DestData = Gray8.LockBits(new Rectangle(0, 0, Gray8.Width, Gray8.Height), ImageLockMode.ReadWrite, Gray8.PixelFormat);
            DrawDogboneDll(EnvID, DestData.Scan0, DestData.Width, DestData.Stride, DestData.Height, CenX, CenY, OuterWidth, OuterHeight, LineWidthHer, LineWidthVer, HorizontalCrossPoint, RoundEP, CornerRadius, Val);
            Gray8.UnlockBits(DestData);
        }

        /// <summary>
        /// Forwards both cross points, horizontal then vertical, ahead of RoundEP.
        /// </summary>
        public static void DrawCross(int EnvID, IntPtr Gray8, int Width, int Stride, int Height, float CenX, float CenY, float OuterWidth, float OuterHeight, float LineWidthHer, float LineWidthVer, float HorizontalCrossPoint, float VertitalCrossPoint, bool RoundEP, float CornerRadius, int Val) 
        { 
            DrawCrossDll(EnvID, Gray8, Width, Stride, Height, CenX, CenY, OuterWidth, OuterHeight, LineWidthHer, LineWidthVer, HorizontalCrossPoint, VertitalCrossPoint, RoundEP, CornerRadius, Val); 
        }

        /// <summary>
        /// Same lock sequence as the dogbone overload plus the extra VertitalCrossPoint argument.
        /// </summary>
        public static void DrawCross(int EnvID, Bitmap Gray8, float CenX, float CenY, float OuterWidth, float OuterHeight, float LineWidthHer, float LineWidthVer, float HorizontalCrossPoint, float VertitalCrossPoint, bool RoundEP, float CornerRadius, int Val)
        {
            if (Gray8.PixelFormat != PixelFormat.Format8bppIndexed) return;
            BitmapData DestData = Gray8.LockBits(new Rectangle(0, 0, Gray8.Width, Gray8.Height), ImageLockMode.ReadWrite, Gray8.PixelFormat);
            DrawCrossDll(EnvID, DestData.Scan0, DestData.Width, DestData.Stride, DestData.Height, CenX, CenY, OuterWidth, OuterHeight, LineWidthHer, LineWidthVer, HorizontalCrossPoint, VertitalCrossPoint, RoundEP, CornerRadius, Val);
            Gray8.UnlockBits(DestData);
        }

        /// <summary>
        /// MiddleCurveSize comes before CornerRadius in the forwarded list.
        /// </summary>
        public static void DrawRadiusedInvertedHomePlate(int EnvID, IntPtr Gray8, int Width, int Stride, int Height, float CenX, float CenY, float OuterWidth, float OuterHeight, float MiddleCurveSize, float CornerRadius, int Val) 
        { 
            DrawRadiusedInvertedHomePlateDll(EnvID, Gray8, Width, Stride, Height, CenX, CenY, OuterWidth, OuterHeight, MiddleCurveSize, CornerRadius, Val); 
        }

        /// <summary>
        /// Locks the whole bitmap and forwards the shape size, curve size and radius unchanged.
        /// </summary>
        public static void DrawRadiusedInvertedHomePlate(int EnvID, Bitmap Gray8, float CenX, float CenY, float OuterWidth, float OuterHeight, float MiddleCurveSize, float CornerRadius, int Val)
        {
            if (Gray8.PixelFormat != PixelFormat.Format8bppIndexed) return;
            BitmapData DestData = Gray8.LockBits(new Rectangle(0, 0, Gray8.Width, Gray8.Height), ImageLockMode.ReadWrite, Gray8.PixelFormat);
            DrawRadiusedInvertedHomePlateDll(EnvID, DestData.Scan0, DestData.Width, DestData.Stride, DestData.Height, CenX, CenY, OuterWidth, OuterHeight, MiddleCurveSize, CornerRadius, Val);
            Gray8.UnlockBits(DestData);
        }

        /// <summary>
        /// CutSizeHer and CutSizeVer are forwarded separately, followed by the acute and obtuse
        /// radii in that order.
        /// </summary>
        public static void DrawFlatHomePlate(int EnvID, IntPtr Gray8, int Width, int Stride, int Height, float CenX, float CenY, float OuterWidth, float OuterHeight, float CutSizeHer, float CutSizeVer, float CornerRadiusAcute, float CornerRadiusObtuse, int Val) 
        { 
            DrawFlatHomePlateDll(EnvID, Gray8, Width, Stride, Height, CenX, CenY, OuterWidth, OuterHeight, CutSizeHer, CutSizeVer, CornerRadiusAcute, CornerRadiusObtuse, Val);
        }
            
        /// <summary>
        /// Same lock pattern; the two cut sizes and two radii pass through without checks.
        /// </summary>
        public static void DrawFlatHomePlate(int EnvID, Bitmap Gray8, float CenX, float CenY, float OuterWidth, float OuterHeight, float CutSizeHer, float CutSizeVer, float CornerRadiusAcute, float CornerRadiusObtuse, int Val)
        {
            if (Gray8.PixelFormat != PixelFormat.Format8bppIndexed) return;
            BitmapData DestData = Gray8.LockBits(new Rectangle(0, 0, Gray8.Width, Gray8.Height), ImageLockMode.ReadWrite, Gray8.PixelFormat);
            DrawFlatHomePlateDll(EnvID, DestData.Scan0, DestData.Width, DestData.Stride, DestData.Height, CenX, CenY, OuterWidth, OuterHeight, CutSizeHer, CutSizeVer, CornerRadiusAcute, CornerRadiusObtuse, Val);
            Gray8.UnlockBits(DestData);
        }

        /// <summary>
        /// Takes a single CutSize where the flat variant takes two.
        /// </summary>
        public static void DrawHomePlate(int EnvID, IntPtr Gray8, int Width, int Stride, int Height, float CenX, float CenY, float OuterWidth, float OuterHeight, float CutSize, float CornerRadiusAcute, float CornerRadiusObtuse, int Val) 
        { 
            DrawHomePlateDll(EnvID, Gray8, Width, Stride, Height, CenX, CenY, OuterWidth, OuterHeight, CutSize, CornerRadiusAcute, CornerRadiusObtuse, Val); 
        }
            
        /// <summary>
        /// Locks, forwards and unlocks like the other Bitmap overloads, with the acute radius
        /// before the obtuse one.
        /// </summary>
        public static void DrawHomePlate(int EnvID, Bitmap Gray8, float CenX, float CenY, float OuterWidth, float OuterHeight, float CutSize, float CornerRadiusAcute, float CornerRadiusObtuse, int Val)
        {
            if (Gray8.PixelFormat != PixelFormat.Format8bppIndexed) return;
            BitmapData DestData = Gray8.LockBits(new Rectangle(0, 0, Gray8.Width, Gray8.Height), ImageLockMode.ReadWrite, Gray8.PixelFormat);
            DrawHomePlateDll(EnvID, DestData.Scan0, DestData.Width, DestData.Stride, DestData.Height, CenX, CenY, OuterWidth, OuterHeight, CutSize, CornerRadiusAcute, CornerRadiusObtuse, Val);
            Gray8.UnlockBits(DestData);
        }

        /// <summary>
        /// Same parameters as DrawHomePlate; only the export reached differs.
        /// </summary>
        public static void DrawInvertedHomePlate(int EnvID, IntPtr Gray8, int Width, int Stride, int Height, float CenX, float CenY, float OuterWidth, float OuterHeight, float CutSize, float CornerRadiusAcute, float CornerRadiusObtuse, int Val) 
        { 
            DrawInvertedHomePlateDll(EnvID, Gray8, Width, Stride, Height, CenX, CenY, OuterWidth, OuterHeight, CutSize, CornerRadiusAcute, CornerRadiusObtuse, Val);
        }
            
        /// <summary>
        /// Mirrors the DrawHomePlate Bitmap overload except for the export it calls.
        /// </summary>
        public static void DrawInvertedHomePlate(int EnvID, Bitmap Gray8, float CenX, float CenY, float OuterWidth, float OuterHeight, float CutSize, float CornerRadiusAcute, float CornerRadiusObtuse, int Val)
        {
            if (Gray8.PixelFormat != PixelFormat.Format8bppIndexed) return;
            BitmapData DestData = Gray8.LockBits(new Rectangle(0, 0, Gray8.Width, Gray8.Height), ImageLockMode.ReadWrite, Gray8.PixelFormat);
            DrawInvertedHomePlateDll(EnvID, DestData.Scan0, DestData.Width, DestData.Stride, DestData.Height, CenX, CenY, OuterWidth, OuterHeight, CutSize, CornerRadiusAcute, CornerRadiusObtuse, Val);
            Gray8.UnlockBits(DestData);
        }

        /// <summary>
        /// A single CornerRadius and a WhichCorners int go to native code as given.
        /// </summary>
        public static void DrawRoundedRectangle(int EnvID, IntPtr Gray8, int Width, int Stride, int Height, float CenX, float CenY, float OuterWidth, float OuterHeight, float CornerRadius, int WhichCorners, int Val) 
        { 
            DrawRoundedRectangleDll(EnvID, Gray8, Width, Stride, Height, CenX, CenY, OuterWidth, OuterHeight, CornerRadius, WhichCorners, Val); 
        }

        /// <summary>
        /// Standard lock sequence; the corner pair follows the outer size.
        /// </summary>
        public static void DrawRoundedRectangle(int EnvID, Bitmap Gray8, float CenX, float CenY, float OuterWidth, float OuterHeight, float CornerRadius, int WhichCorners, int Val)
        {
            if (Gray8.PixelFormat != PixelFormat.Format8bppIndexed) return;
            BitmapData DestData = Gray8.LockBits(new Rectangle(0, 0, Gray8.Width, Gray8.Height), ImageLockMode.ReadWrite, Gray8.PixelFormat);
            DrawRoundedRectangleDll(EnvID, DestData.Scan0, DestData.Width, DestData.Stride, DestData.Height, CenX, CenY, OuterWidth, OuterHeight, CornerRadius, WhichCorners, Val);
            Gray8.UnlockBits(DestData);
        }

        /// <summary>
        /// Same parameters as DrawRoundedRectangle; the corner size travels through the argument
        /// named CornerRadius.
        /// </summary>
        public static void DrawChamferedRectangle(int EnvID, IntPtr Gray8, int Width, int Stride, int Height, float CenX, float CenY, float OuterWidth, float OuterHeight, float CornerRadius, int WhichCorners, int Val) 
        { 
            DrawChamferedRectangleDll(EnvID, Gray8, Width, Stride, Height, CenX, CenY, OuterWidth, OuterHeight, CornerRadius, WhichCorners, Val);
        }
        
        /// <summary>
        /// Locks the whole bitmap and forwards the same argument set as the rounded rectangle to
        /// the chamfered export.
        /// </summary>
        public static void DrawChamferedRectangle(int EnvID, Bitmap Gray8, float CenX, float CenY, float OuterWidth, float OuterHeight, float CornerRadius, int WhichCorners, int Val)
        {
            if (Gray8.PixelFormat != PixelFormat.Format8bppIndexed) return;
            BitmapData DestData = Gray8.LockBits(new Rectangle(0, 0, Gray8.Width, Gray8.Height), ImageLockMode.ReadWrite, Gray8.PixelFormat);
            // Only the export differs from the rounded-rectangle Bitmap overload above; all values
            // reach it unchanged.
            DrawChamferedRectangleDll(EnvID, DestData.Scan0, DestData.Width, DestData.Stride, DestData.Height, CenX, CenY, OuterWidth, OuterHeight, CornerRadius, WhichCorners, Val);
            Gray8.UnlockBits(DestData);
        }
    }
}
