/*
 * Wraps a native 8-bit grayscale drawing library (GDICpp.dll) for managed callers. Most entry
 * points flatten managed geometry into interleaved x,y float arrays, or into unmanaged blocks for
 * path groups, and pass them to a native export with cdecl calling convention. Points are written
 * back into the caller's arrays where the native side changes them. Bitmap overloads lock the
 * whole image, hand its Scan0, width, stride and height to the same exports as the raw-pointer
 * overloads, and unlock afterwards. An integer environment ID selects a transform state kept on
 * the native side; the transform calls change it and the drawing calls pass it through. Text
 * drawing alone keeps managed state: one shared GDI+ canvas, graphics object and brush on a single
 * instance, which render a string before it is copied into a gray image.
 */
using System; 
using System.Drawing; 
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace GDICpp
{
    /// <summary>
    /// Static members form a stateless pass-through to the native library. The instance members
    /// share the canvas, graphics object and brush fields, reached through the single Instance.
    /// </summary>
    public class Caller
    {
        /// <summary>
        /// Created eagerly by the static initializer, so Instance never returns null and no other
        /// code can build a second text canvas.
        /// </summary>
        private static Caller s_Instance = new Caller();
        public static Caller Instance
        { 
            get { return Caller.s_Instance; }                 
        }

        /// <summary>
        /// Private so that Instance is the only object that owns the text canvas fields below.
        /// </summary>
        private Caller()
        {
        }

        /// <summary>
        /// Off-screen 24-bit RGB surface that every string is rendered onto before its pixels are
        /// copied out; null until setMaxStringSize runs, which DrawString triggers on first use.
        /// </summary>
        Bitmap m_Canvas = null;
        /// <summary>
        /// Graphics bound to m_Canvas; it is replaced together with the canvas and must not outlive
        /// it.
        /// </summary>
        Graphics m_Graphics = null;
        /// <summary>
        /// Cached text brush, kept between DrawString calls and rebuilt only when the requested
        /// gray level changes.
        /// </summary>
        SolidBrush m_Brush = null;
        /// <summary>
        /// Sets the largest text area that can be rendered, by replacing the canvas with a new
        /// Width x Height one; the brush is left untouched.
        /// </summary>
        public void setMaxStringSize(int Width, int Height)
        {
            // The old Graphics is disposed before the bitmap it draws on, so it never refers to a
            // freed image.
            if (m_Graphics != null) m_Graphics.Dispose();
            if (m_Canvas != null) m_Canvas.Dispose();

            // 24bpp RGB is the source format handed to SubDIB2SubGrayDll as the DIB side; a gray
            // brush on a black background gives equal R, G and B in every drawn pixel.
            m_Canvas = new Bitmap(Width, Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            m_Graphics = Graphics.FromImage(m_Canvas);
        }
        /// <summary>
        /// Renders Str onto the shared canvas, then lets the native SubDIB2SubGray copy the
        /// measured text rectangle into the Gray8 bitmap at Position, turned by Angle. Calls share
        /// the canvas, so the size set by setMaxStringSize applies to every string.
        /// </summary>
        public void DrawString(Bitmap Gray8, Point Position, float Angle, string Str, Font Font, int GrayVal)
        {
            // The brush is kept only while its R, G and B all equal GrayVal. For example, a cached
            // brush of 200 followed by a call with 128 disposes it and builds a new one.
            if (m_Brush != null)
            {
                if (m_Brush.Color.R != GrayVal || m_Brush.Color.G != GrayVal || m_Brush.Color.B != GrayVal)
                {
                    m_Brush.Dispose();
                    m_Brush = null;
                }
            }
            if (m_Brush == null)
            {
                // Color.FromArgb with three components throws ArgumentException for a GrayVal
                // outside 0..255.
                m_Brush = new SolidBrush(System.Drawing.Color.FromArgb(GrayVal, GrayVal, GrayVal));
            }
            // First use without setMaxStringSize gets a 1000 x 200 canvas.
            if (m_Graphics == null)setMaxStringSize(1000, 200);
            // The measured size becomes the copied region after truncation toward zero; for
            // example, 123.6 x 18.2 gives a 123 x 18 region at (0, 0).
            SizeF size = m_Graphics.MeasureString(Str, Font);
               
            // Text is drawn at the canvas origin so the region copied out below starts at (0, 0);
            // the canvas is cleared first, so pixels from earlier strings do not stay on it.
            m_Graphics.Clear(Color.Black);
            m_Graphics.DrawString(Str, Font, m_Brush, 0, 0);
           

            // The whole canvas is locked so the native side gets its base pointer and real stride,
            // including row padding.
            System.Drawing.Imaging.BitmapData bmpDataSrc = m_Canvas.LockBits
                (new Rectangle(0, 0, m_Canvas.Width, m_Canvas.Height),
                System.Drawing.Imaging.ImageLockMode.ReadWrite,
                m_Canvas.PixelFormat);

            // The destination is locked in its own pixel format and passed with its own stride;
            // the native call writes into it directly.
            System.Drawing.Imaging.BitmapData bmpDataDst = Gray8.LockBits
                (new Rectangle(0, 0, Gray8.Width, Gray8.Height),
                System.Drawing.Imaging.ImageLockMode.ReadWrite,
                Gray8.PixelFormat);

            // Arguments are the source buffer and its size, the text region inside it starting at
            // (0, 0), the destination buffer and its size, then the destination point and rotation
            // angle.
            SubDIB2SubGrayDll(bmpDataSrc.Scan0, bmpDataSrc.Width, bmpDataSrc.Stride, bmpDataSrc.Height,
                0, 0, (int)size.Width, (int)size.Height,
                bmpDataDst.Scan0, bmpDataDst.Width, bmpDataDst.Stride, bmpDataDst.Height,
                Position.X, Position.Y, Angle);

            // Both locks are released after the native call returns, destination first, so neither
            // bitmap stays locked.
            Gray8.UnlockBits(bmpDataDst);
            m_Canvas.UnlockBits(bmpDataSrc);
        }
        /// <summary>
        /// Same as the Bitmap overload, but the destination is a caller-owned buffer described by
        /// pointer, width, stride and height. The caller must keep that memory valid for the length
        /// of the call.
        /// </summary>
        public void DrawString(IntPtr Gray8, int Width, int Stride, int Height, Point Position, float Angle, string Str, Font Font, int GrayVal)
        {
            if (m_Brush != null)
            {
                if (m_Brush.Color.R != GrayVal || m_Brush.Color.G != GrayVal || m_Brush.Color.B != GrayVal)
                {
                    m_Brush.Dispose();
                    m_Brush = null;
                }
            }
            if (m_Brush == null)
            {
                m_Brush = new SolidBrush(System.Drawing.Color.FromArgb(GrayVal, GrayVal, GrayVal));
            }
            // Lazy canvas creation as in the other overload, so either overload can be called
            // first.
            if (m_Graphics == null) setMaxStringSize(1000, 200);
            SizeF size = m_Graphics.MeasureString(Str, Font);
            m_Graphics.Clear(Color.Black);

            m_Graphics.DrawString(Str, Font, m_Brush, 0, 0);


            // Only the canvas needs locking here, since the destination is already raw memory.
            System.Drawing.Imaging.BitmapData bmpDataSrc = m_Canvas.LockBits
                (new Rectangle(0, 0, m_Canvas.Width, m_Canvas.Height),
                System.Drawing.Imaging.ImageLockMode.ReadWrite,
                m_Canvas.PixelFormat);

            // Gray8 and its dimensions are forwarded exactly as given; no size check happens on
            // the managed side.
            SubDIB2SubGrayDll(bmpDataSrc.Scan0, bmpDataSrc.Width, bmpDataSrc.Stride, bmpDataSrc.Height,
                0, 0, (int)size.Width, (int)size.Height,
                Gray8, Width, Stride, Height,
                Position.X, Position.Y, Angle);


            // Releases the canvas lock taken above so the next DrawString can lock it again.
            m_Canvas.UnlockBits(bmpDataSrc);
        }

        /// <summary>
        /// Sends a group of paths to the native adjustPointsAvoidAdherent and writes the adjusted
        /// coordinates back into PathsVerts in place. Positive holds one byte per path; if the two
        /// lengths differ, nothing is changed.
        /// </summary>
        public static void adjustGroupPoints(PointF[][] PathsVerts, byte[] Positive)
        {
            // A length mismatch returns silently, leaving every point as it was.
            if (PathsVerts.Length != Positive.Length) return;
            IntPtr[] Vertss = new IntPtr[PathsVerts.Length];
            Int32[] VertNums = new Int32[PathsVerts.Length];
            unsafe
            {
                for (int i = 0; i < PathsVerts.Length; i++)
                {
                    // Each path gets its own unmanaged block of 4 bytes per float times 2 floats
                    // per vertex; a 5-vertex path takes 40 bytes. The native function receives an
                    // array of these block pointers.
                    Vertss[i] = Marshal.AllocHGlobal(4 * PathsVerts[i].Length * 2);
                    VertNums[i] = PathsVerts[i].Length;
                    float* pfVerts = (float*)Vertss[i].ToPointer();
                    for (int j = 0; j < PathsVerts[i].Length; j++)
                    {
                        pfVerts[j * 2] = PathsVerts[i][j].X;
                        pfVerts[j * 2 + 1] = PathsVerts[i][j].Y;
                    }
                }
            }
            // The native side edits the blocks in place and receives vertex counts per path; the
            // copy-back below reads the same number of vertices per path.
            adjustPointsAvoidAdherent(Vertss, VertNums, PathsVerts.Length, Positive);
            unsafe
            {
                // Assigning to PathsVerts[i][j].X changes the array element itself, because array
                // elements of a struct type are variables, so the caller sees the new points.
                for (int i = 0; i < PathsVerts.Length; i++)
                {
                    VertNums[i] = PathsVerts[i].Length;
                    float* pfVerts = (float*)Vertss[i].ToPointer();
                    for (int j = 0; j < PathsVerts[i].Length; j++)
                    {
                        PathsVerts[i][j].X = pfVerts[j * 2];
                        PathsVerts[i][j].Y = pfVerts[j * 2+1];
                    }
                }
            }
            // Every block allocated above is released here once the results are copied out.
            for (int i = 0; i < PathsVerts.Length; i++)
                Marshal.FreeHGlobal(Vertss[i]);

             
        }
        /// <summary>
        /// Removes or combines points closer than MergeDistance using the native mergePoints and
        /// returns a new, possibly shorter array; Verts itself is not modified.
        /// </summary>
        public static PointF[] mergePoints(PointF[] Verts, float MergeDistance)
        {
            float[] PtInOut = new float[Verts.Length * 2];
            for (int i = 0; i < Verts.Length; i++)
            {
                PtInOut[i * 2] = Verts[i].X;
                PtInOut[i * 2 + 1] = Verts[i].Y;
            }
            int sz = Verts.Length;
            // sz goes in as the point count and comes back as the count kept; only the first sz
            // x,y pairs of PtInOut are read afterwards.
            mergePoints(PtInOut, ref sz, MergeDistance);
            // With 10 input points and a returned sz of 7, the result has 7 points taken from the
            // front of the buffer.
            PointF[] O = new PointF[sz];
            for (int i = 0; i < sz; i++)
            {
                O[i].X = PtInOut[i * 2];
                O[i].Y = PtInOut[i * 2 + 1];
            }
            return O;
        }
        /// <summary>
        /// Integer variant of mergePoints: coordinates are widened to float for the native call and
        /// converted back afterwards.
        /// </summary>
        public static Point[] mergePoints(Point[] Verts, float MergeDistance)
        {
            float[] PtInOut = new float[Verts.Length * 2];
            for (int i = 0; i < Verts.Length; i++)
            {
                PtInOut[i * 2] = Verts[i].X;
                PtInOut[i * 2 + 1] = Verts[i].Y;
            }
            int sz = Verts.Length;
            mergePoints(PtInOut, ref sz, MergeDistance);
            Point[] O = new Point[sz];
            for (int i = 0; i < sz; i++)
            {
                // The int cast truncates toward zero, so 3.7 becomes 3 and -2.5 becomes -2.
                O[i].X = (int)PtInOut[i * 2];
                O[i].Y = (int)PtInOut[i * 2 + 1];
            }
            return O;
        }

        /// <summary>
        /// The transform exports below act on a native environment chosen by an integer ID; each
        /// public wrapper ignores a negative ID without calling native code.
        /// </summary>
        [DllImport("GDICpp.dll", EntryPoint = "InitTransform", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void InitTransformDll(int nID);
        /// <summary>
        /// Resets the transform of environment EnvID through the native InitTransform; negative IDs
        /// are a no-op.
        /// </summary>
        public static void InitTransform(int EnvID)
        {
            if (EnvID < 0) return;
            InitTransformDll(EnvID);
        }

        [DllImport("GDICpp.dll", EntryPoint = "TranslateTransform", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void TranslateTransformDll(int nID, float fX, float fY);
        public static void TranslateTransform(int EnvID, float X, float Y)
        {
            if (EnvID < 0) return;
            TranslateTransformDll(EnvID, X, Y);
        }

        [DllImport("GDICpp.dll", EntryPoint = "RotateTransform", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void RotateTransformDll(int nID, float fAngle);
        public static void RotateTransform(int EnvID, float Angle)
        {
            if (EnvID < 0) return;
            RotateTransformDll(EnvID, Angle);
        }
        
        /// <summary>
        /// MarshalAs I1 sends each bool as one byte instead of the default 4-byte Win32 BOOL,
        /// matching a one-byte native parameter.
        /// </summary>
        [DllImport("GDICpp.dll", EntryPoint = "FlipTransform", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void FlipTransformDll(int nID, [MarshalAs(UnmanagedType.I1)] bool bX, [MarshalAs(UnmanagedType.I1)] bool bY);
        public static void FlipTransform(int EnvID, bool FlipX, bool FlipY)
        {
            if (EnvID < 0) return;
            FlipTransformDll(EnvID, FlipX, FlipY);
        }

        /// <summary>
        /// Native parameter order is destination first, then source.
        /// </summary>
        [DllImport("GDICpp.dll", EntryPoint = "copyEnv", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void copyEnvDll(int nDstID, int nSrcID);
        public static void copyEnv(int DstID, int SrcID)
        {
            // Returns without copying if either ID is negative.
            if (SrcID < 0 || DstID < 0) return;
            copyEnvDll(DstID, SrcID);
        }

        [DllImport("GDICpp.dll", EntryPoint = "getMatrix", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void getMatrixDll(int nID, float[] pfMtx9f);
        /// <summary>
        /// Reads the 3 x 3 matrix of environment ID into a new 9-float array.
        /// </summary>
        public static void getMatrix(int ID, out float[] Matrix9f)
        {
            // The array is allocated before the ID check, so a negative ID yields a zero-filled
            // array, never null.
            Matrix9f = new float[9];
            if (ID < 0) return;
            getMatrixDll(ID, Matrix9f);
        }
        [DllImport("GDICpp.dll", EntryPoint = "setMatrix", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void setMatrixDll(int nID, float[] pfMtx9f);
        /// <summary>
        /// Loads a 3 x 3 matrix into environment ID; arrays whose length is not 9 and negative IDs
        /// are ignored.
        /// </summary>
        public static void setMatrix(int ID, float[] Matrix9f)
        {
            if (ID < 0 || Matrix9f.Length != 9) return;
            setMatrixDll(ID, Matrix9f);
        }
        /// <summary>
        /// The blittable float array is pinned during the call, so the native merge rewrites
        /// PtInOut directly and reports the new count through the ref parameter.
        /// </summary>
        [DllImport("GDICpp.dll", EntryPoint = "mergePoints", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void mergePoints(float[] pfVerts2f, ref int pnVertNum, float fMergeDistance);

        /// <summary>
        /// Receives the rectangles already flattened by GridShielding into four ints each, with
        /// nROINum giving the rectangle count.
        /// </summary>
        [DllImport("GDICpp.dll", EntryPoint = "GridShielding", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void GridShieldingDll(IntPtr scan0, int width, int stride, int height, int maxSpacing, int iVal, int[] pnROIs, int nROINum);

        /// <summary>
        /// pfVerts holds unmanaged block pointers, one per path; pnVertNum and pbPositive run in
        /// parallel with it, nPathNum entries each.
        /// </summary>
        [DllImport("GDICpp.dll", EntryPoint = "adjustPointsAvoidAdherent", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void adjustPointsAvoidAdherent(IntPtr [] pfVerts, int[] pnVertNum, int nPathNum, byte[] pbPositive);

        [DllImport("GDICpp.dll", EntryPoint = "clear", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void clearDll(IntPtr Gray8, int nWidth, int nStride, int nHeight);

        [DllImport("GDICpp.dll", EntryPoint = "erode", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void erodeDll(IntPtr puchMono, int nWidth, int nStride, int nHeight, int nErodeTimes);

        /// <summary>
        /// The drawing exports take the environment ID and the image as pointer, width, stride and
        /// height, followed by shape parameters and the gray value written.
        /// </summary>
        [DllImport("GDICpp.dll", EntryPoint = "FillCircle", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void FillCircleDll(int nID, IntPtr Gray8, int nWidth, int nStride, int nHeight, float fCenX, float fCenY, float fRadius, int nVal);

        [DllImport("GDICpp.dll", EntryPoint = "DrawCircle", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void DrawCircleDll(int nID, IntPtr puchMono, int nWidth, int nStride, int nHeight, float fCenX, float fCenY, float fRadius, float fLineWidth, int nVal);

        [DllImport("GDICpp.dll", EntryPoint = "FillEllipse", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void FillEllipseDll(int nID, IntPtr Gray8, int nWidth, int nStride, int nHeight, float fCenX, float fCenY, float fA, float fB,
            float fAngle, int nVal);

        [DllImport("GDICpp.dll", EntryPoint = "DrawEllipse", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void DrawEllipseDll(int nID, IntPtr Gray8, int nWidth, int nStride, int nHeight, float fCenX, float fCenY, float fA, float fB,
            float fAngle, float fLineWidth, int nVal);

        /// <summary>
        /// Each end of the line has its own round-end flag, marshaled as one byte.
        /// </summary>
        [DllImport("GDICpp.dll", EntryPoint = "DrawLine", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void DrawLineDll(int nID, IntPtr Gray8, int nWidth, int nStride, int nHeight, float fSX, float fSY,
            float fEX, float fEY, float fLineWidth, [MarshalAs(UnmanagedType.I1)] bool bRoundEndSP, [MarshalAs(UnmanagedType.I1)] bool bRoundEndEP, int nVal);

        [DllImport("GDICpp.dll", EntryPoint = "DrawArc", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void DrawArcDll(int nID, IntPtr Gray8, int nWidth, int nStride, int nHeight, float fCenX, float fCenY, float fRadius,
            float fStartAngle, float fEndAngle, float fLineWidth, [MarshalAs(UnmanagedType.I1)] bool bRoundEnd, int nVal);

        /// <summary>
        /// The native parameter order places RoundBend before fLineWidth; the wrappers reorder
        /// their arguments to match.
        /// </summary>
        [DllImport("GDICpp.dll", EntryPoint = "DrawRectangle", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void DrawRectangleDll(int nID, IntPtr Gray8, int nWidth, int nStride, int nHeight, float fSX, float fSY,
            float fWidth, float fHeight, float fAngle, [MarshalAs(UnmanagedType.I1)] bool bRoundBend, float fLineWidth, int nVal);

        [DllImport("GDICpp.dll", EntryPoint = "DrawPath", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void DrawPathDll(int nID, IntPtr Gray8, int nWidth, int nStride, int nHeight, float[] pfVerts,
            int nVertNum, float fLineWidth, [MarshalAs(UnmanagedType.I1)] bool bRoundBend, [MarshalAs(UnmanagedType.I1)] bool bRoundEnd, int nVal);

        [DllImport("GDICpp.dll", EntryPoint = "FillRectangle", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void FillRectangleDll(int nID, IntPtr Gray8, int nWidth, int nStride, int nHeight, float fSX, float fSY,
            float fWidth, float fHeight, float fAngle, int nVal);

        [DllImport("GDICpp.dll", EntryPoint = "FillDiamond", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void FillDiamondDll(int nID, IntPtr Gray8, int nWidth, int nStride, int nHeight, float fSX, float fSY,
            float fWidth, float fHeight, float fAngle, int nVal);

        /// <summary>
        /// The managed name FillPathDll binds to the native export named FillPath1.
        /// </summary>
        [DllImport("GDICpp.dll", EntryPoint = "FillPath1", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void FillPathDll(int nID, IntPtr Gray8, int nWidth, int nStride, int nHeight, float[] pfVerts, int nVertNum, int nVal);

        /// <summary>
        /// Same layout as adjustPointsAvoidAdherent plus the image and fill value; FillPathGroup
        /// builds the pointer array.
        /// </summary>
        [DllImport("GDICpp.dll", EntryPoint = "FillPaths", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void FillPathsDll(int nID, IntPtr Gray8, int nWidth, int nStride, int nHeight, IntPtr [] pfVerts, int[] pnVertNum, int nPathNum, byte[] pbPositive, int nVal);

        [DllImport("GDICpp.dll", EntryPoint = "FillSector", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void FillSectorDll(int nID, IntPtr puchMono, int nWidth, int nStride, int nHeight, float fCenX, float fCenY, float fRadius, 
            float fStartAngle, float fEndAngle, int nVal);

        [DllImport("GDICpp.dll", EntryPoint = "FillButterfly", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void FillButterflyDll(int nID, IntPtr puchMono, int nWidth, int nStride, int nHeight, float fCenX, float fCenY, float fRadius, int nVal);
        /// <summary>
        /// Converts each mask rectangle to inclusive bounds in the order maxY, minY, minX, maxX
        /// before calling the native GridShielding. It is an instance member but uses none of the
        /// instance's fields.
        /// </summary>
        public void GridShielding(IntPtr scan0, int width, int stride, int height, int maxSpacing, int iVal, Rectangle[] MaskROIs)
        {
            int[] pnROIs = new int[MaskROIs.Length * 4];
            for (int i = 0; i < MaskROIs.Length; i++)
            {
                // Bounds are inclusive, hence the minus one: X=10, Y=20, Width=5, Height=3 gives
                // maxY 22, minY 20, minX 10, maxX 14.
                pnROIs[i * 4] = MaskROIs[i].Y + MaskROIs[i].Height - 1;             //nMaxY
                pnROIs[i * 4 + 1] = MaskROIs[i].Y;                                    //nMinY
                pnROIs[i * 4 + 2] = MaskROIs[i].X;                                    //nMinX
                pnROIs[i * 4 + 3] = MaskROIs[i].X + MaskROIs[i].Width - 1;             //nMaxX
            }
            GridShieldingDll(scan0, width, stride, height, maxSpacing, iVal, pnROIs, MaskROIs.Length);
        }
        [DllImport("GDICpp.dll", EntryPoint = "FillSquareButterfly", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void FillSquareButterflyDll(int nID, IntPtr puchMono, int nWidth, int nStride, int nHeight, float fX, float fY, float fSize, int nVal);

        /// <summary>
        /// Used by both DrawString overloads: a region of the 24-bit canvas is copied into a gray
        /// buffer around a destination centre at an angle.
        /// </summary>
        [DllImport("GDICpp.dll", EntryPoint = "SubDIB2SubGray", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void SubDIB2SubGrayDll(IntPtr puchDIB, int nWidthDIB, int nStrideDIB, int nHeightDIB,
                        int nROIx, int nROIy, int nROIWidth, int nROIHeight,
                        IntPtr puchGray, int nWidthGray, int nStrideGray, int nHeightGray,
                        int nDstCenx, int nDstCeny, float fAngle);

        [DllImport("GDICpp.dll", EntryPoint = "getArcOutline", CallingConvention = CallingConvention.Cdecl)]
        protected static extern int getArcOutlineDll(int nID, float fCenX, float fCenY, float fRadius, float fStartAngle, float fEndAngle,
            float[] pfOutline, int nMaxOutlineLen);

        [DllImport("GDICpp.dll", EntryPoint = "transformPoints", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void transformPointsDll(int nID, float[] pfPoints2F, int nPointNum);

        [DllImport("GDICpp.dll", EntryPoint = "transformArc", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void transformArcDll(int nID, ref float pfCenX, ref float pfCenY, float fRadius, ref float pfStartAngle, ref float pfEndAngle);

        [DllImport("GDICpp.dll", EntryPoint = "SpaceAGbl2SpaceBGbl", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void SpaceAGbl2SpaceBGblDll(float[] pfMtxA9f, float[] pfMtxB9f, float[] pfPoints2F, int nPointNum);

        /// <summary>
        /// Asks the native side for the outline points of an arc in environment ID and grows the
        /// buffer until they fit.
        /// </summary>
        public static PointF[] getArcOutline(int ID, PointF Center, float Radius, float StartAngle, float EndAngle)
        {
            PointF[] result = new PointF[0];
            // Starting capacity in points; the float buffer below holds twice this many values.
            int nPointNum = 10000;
            while (true)
            {
                float[] OutLine = new float[nPointNum * 2];
                // The native call returns the number of points it produced and receives the buffer
                // length counted in floats.
                int nPointRealNum = getArcOutlineDll(ID, Center.X, Center.Y, Radius, StartAngle, EndAngle, OutLine, OutLine.Length);
                // A count below capacity is taken as complete. A count equal to or above it
                // triggers a retry with a larger buffer.
                if (nPointRealNum < nPointNum)
                {
                    result = new PointF[nPointRealNum];
                    for (int i = 0; i < nPointRealNum; i++)
                    {
                        result[i].X = OutLine[i * 2];
                        result[i].Y = OutLine[i * 2 + 1];
                    }
                    break;
                }
                // Capacity grows by half each pass: 10000, 15000, 22500, and so on. The loop exits
                // only through the break above.
                nPointNum = (int)(nPointNum * 1.5f);
            }
            return result;
        }
        /// <summary>
        /// Transforms Points in place with the matrix of environment ID, via a temporary
        /// interleaved float array.
        /// </summary>
        public static void transformPoints(int ID, PointF[] Points)
        {
            int nPointNum = Points.Length;
            float[] pfPoints = new float[nPointNum * 2];
            for (int i = 0; i < nPointNum; i++)
            {
                pfPoints[i * 2] = Points[i].X;
                pfPoints[i * 2 + 1] = Points[i].Y;
            }
            // The native call overwrites pfPoints in place; the loop below writes the results back
            // into the caller's array.
            transformPointsDll(ID, pfPoints, nPointNum);
            for (int i = 0; i < nPointNum; i++)
            {
                Points[i].X = pfPoints[i * 2];
                Points[i].Y = pfPoints[i * 2 + 1];
            }
        }
        /// <summary>
        /// Maps points from the space of MtxA to the space of MtxB in place, with both 9-float
        /// matrices passed straight through.
        /// </summary>
        public static void SpaceAGbl2SpaceBGbl(float[] MtxA, float[] MtxB, PointF[] GblPointsOfSpaceA)
        {
            int nPointNum = GblPointsOfSpaceA.Length;
            float[] Points = new float[nPointNum * 2];
            for (int i = 0; i < nPointNum; i++)
            {
                Points[i * 2] = GblPointsOfSpaceA[i].X;
                Points[i * 2 + 1] = GblPointsOfSpaceA[i].Y;
            }
            SpaceAGbl2SpaceBGblDll(MtxA, MtxB, Points, nPointNum);
            for (int i = 0; i < nPointNum; i++)
            {
                GblPointsOfSpaceA[i].X = Points[i * 2];
                GblPointsOfSpaceA[i].Y = Points[i * 2 + 1];
            }
        }
        /// <summary>
        /// Transforms an arc's centre and angle range in place; Radius is passed only by value, so
        /// it is not updated.
        /// </summary>
        public static void transformArc(int ID, ref PointF Center, float Radius, ref float StartAngle, ref float EndAngle)
        {
            // Locals are needed because PointF.X and PointF.Y are properties, and C# cannot pass a
            // property by ref.
            float cx = Center.X;
            float cy = Center.Y;
            transformArcDll(ID, ref cx, ref cy, Radius, ref StartAngle, ref EndAngle);
            Center.X = cx;
            Center.Y = cy;
        }
        /// <summary>
        /// Raw-pointer overloads from here on forward their arguments unchanged, with no format or
        /// ID check; the memory must stay valid during the call.
        /// </summary>
        public static void clear(IntPtr Gray8, int Width, int Stride, int Height)
        {
            clearDll(Gray8, Width, Stride, Height);
        }
        public static void erode(IntPtr Gray8, int Width, int Stride, int Height, int ErodeTimes)
        {
            erodeDll(Gray8, Width, Stride, Height, ErodeTimes);
        }
        public static void FillCircle(int EnvID, IntPtr Gray8, int Width, int Stride, int Height, PointF Center, float Radius, int FillVal)
        {
            FillCircleDll(EnvID, Gray8, Width, Stride, Height, Center.X, Center.Y, Radius, FillVal);
        }
        /// <summary>
        /// LineWidth is an int here and is widened to float for the native call.
        /// </summary>
        public static void DrawCircle(int EnvID, IntPtr Gray8, int Width, int Stride, int Height, PointF Center, float Radius, int LineWidth, int FillVal)
        {
            DrawCircleDll(EnvID, Gray8, Width, Stride, Height, Center.X, Center.Y, Radius, LineWidth, FillVal);
        }
        public static void FillEllipse(int EnvID, IntPtr Gray8, int Width, int Stride, int Height, PointF Center, float A, float B, float Angle, int Val)
        {
            FillEllipseDll(EnvID, Gray8, Width, Stride, Height, Center.X, Center.Y, A, B, Angle, Val);
        }
        public static void DrawEllipse(int EnvID, IntPtr Gray8, int Width, int Stride, int Height, PointF Center, float A, float B, float Angle, float LineWidth, int Val)
        {
            DrawEllipseDll(EnvID, Gray8, Width, Stride, Height, Center.X, Center.Y, A, B, Angle, LineWidth, Val);
        }
        /// <summary>
        /// RoundEndSP applies to Start and RoundEndEP applies to End.
        /// </summary>
        public static void DrawLine(int EnvID, IntPtr Gray8, int Width, int Stride, int Height, PointF Start, PointF End, float LineWidth, bool RoundEndSP, bool RoundEndEP, int Val)
        {
            DrawLineDll(EnvID, Gray8, Width, Stride, Height, Start.X, Start.Y, End.X, End.Y, LineWidth, RoundEndSP, RoundEndEP, Val);
        }
        public static void DrawArc(int EnvID, IntPtr Gray8, int Width, int Stride, int Height, PointF Center, float Radius, float StartAngle, float EndAngle,
            float LineWidth, bool RoundEnd, int Val)
        {
            DrawArcDll(EnvID, Gray8, Width, Stride, Height, Center.X, Center.Y, Radius, StartAngle, EndAngle, LineWidth, RoundEnd, Val);
        }
        public static void DrawRectangle(int EnvID, IntPtr Gray8, int Width, int Stride, int Height, RectangleF Rect,
            float Angle, float LineWidth, bool RoundBend, int Val)
        {
            // RoundBend and LineWidth swap places here to match the native signature.
            DrawRectangleDll(EnvID, Gray8, Width, Stride, Height, Rect.X, Rect.Y, Rect.Width, Rect.Height, Angle, RoundBend, LineWidth, Val);
        }
        /// <summary>
        /// Flattens Verts to x,y pairs and strokes them as one polyline; Verts.Length is passed as
        /// the vertex count.
        /// </summary>
        public static void DrawPath(int EnvID, IntPtr Gray8, int Width, int Stride, int Height, PointF[] Verts,
            float LineWidth, bool RoundBend, bool RoundEnd, int Val)
        {
            float[] pfVerts = new float[Verts.Length * 2];
            for (int i = 0; i < Verts.Length; i++)
            {
                pfVerts[i * 2] = Verts[i].X;
                pfVerts[i * 2 + 1] = Verts[i].Y;
            }
            DrawPathDll(EnvID, Gray8, Width, Stride, Height, pfVerts, Verts.Length, LineWidth, RoundBend, RoundEnd, Val);
        }
        public static void FillRectangle(int EnvID, IntPtr Gray8, int Width, int Stride, int Height, RectangleF Rect,
            float Angle, int Val)
        {
            FillRectangleDll(EnvID, Gray8, Width, Stride, Height, Rect.X, Rect.Y, Rect.Width, Rect.Height, Angle, Val);
        }
        public static void FillDiamond(int EnvID, IntPtr Gray8, int Width, int Stride, int Height, RectangleF Rect,
           float Angle, int Val)
        {
            FillDiamondDll(EnvID, Gray8, Width, Stride, Height, Rect.X, Rect.Y, Rect.Width, Rect.Height, Angle, Val);
        }
        /// <summary>
        /// Fills the polygon given by Verts through the FillPath1 export.
        /// </summary>
        public static void FillPath(int EnvID, IntPtr Gray8, int Width, int Stride, int Height, PointF[] Verts, int Val)
        {
            float[] pfVerts = new float[Verts.Length * 2];
            for (int i = 0; i < Verts.Length; i++)
            {
                pfVerts[i * 2] = Verts[i].X;
                pfVerts[i * 2 + 1] = Verts[i].Y;
            }
            FillPathDll(EnvID, Gray8, Width, Stride, Height, pfVerts, Verts.Length, Val);
        }
        /// <summary>
        /// Fills several paths in one native call, with one Positive byte per path passed alongside
        /// the vertex blocks. Mismatched lengths draw nothing.
        /// </summary>
        public static void FillPathGroup(int EnvID, IntPtr Gray8, int Width, int Stride, int Height, PointF[][] PathsVerts, byte[] Positive, int Val)
        {
            if (PathsVerts.Length != Positive.Length) return;
            IntPtr[] Verts = new IntPtr[PathsVerts.Length];
            Int32[] VertNums = new Int32[PathsVerts.Length];
            unsafe
            {
                for (int i = 0; i < PathsVerts.Length; i++)
                {
                    // Same unmanaged layout as adjustGroupPoints: 8 bytes per vertex, one block
                    // per path.
                    Verts[i] = Marshal.AllocHGlobal(4 * PathsVerts[i].Length*2);
                    VertNums[i] = PathsVerts[i].Length;
                    float* pfVerts = (float*)Verts[i].ToPointer();
                    for (int j = 0; j < PathsVerts[i].Length; j++)
                    {
                        pfVerts[j * 2] = PathsVerts[i][j].X;
                        pfVerts[j * 2 + 1] = PathsVerts[i][j].Y;
                    }
                }
            }
            // The native fill only reads the blocks, so nothing is copied back afterwards.
            FillPathsDll(EnvID, Gray8, Width, Stride, Height, Verts, VertNums, PathsVerts.Length, Positive, Val);
            // Frees every block after the fill returns.
            for (int i = 0; i < PathsVerts.Length; i++)
                Marshal.FreeHGlobal(Verts[i]);
        }
        public static void FillSector(int EnvID, IntPtr Gray8, int Width, int Stride, int Height, PointF Center, float Radius, float StartAngle, float EndAngle, int Val)
        {
            FillSectorDll(EnvID, Gray8, Width, Stride, Height, Center.X, Center.Y, Radius, StartAngle, EndAngle, Val);
        }
        public static void FillButterfly(int EnvID, IntPtr Gray8, int Width, int Stride, int Height, PointF Center, float Radius, int Val)
        {
            FillButterflyDll(EnvID, Gray8, Width, Stride, Height, Center.X, Center.Y, Radius, Val);
        }
        public static void FillSquareButterfly(int EnvID, IntPtr Gray8, int Width, int Stride, int Height, PointF Center, float Size, int Val)
        {
            FillSquareButterflyDll(EnvID, Gray8, Width, Stride, Height, Center.X, Center.Y, Size, Val);
            return;
        }
        /// <summary>
        /// Bitmap overloads from here on accept only 8bpp indexed images and silently return for
        /// any other format. Each one locks the full image, calls the native export and unlocks it
        /// again.
        /// </summary>
        public static void FillSector(int EnvID, Bitmap Gray8, PointF Center, float Radius, float StartAngle, float EndAngle, int Val)
        {
            if (Gray8.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed) return;
            // Locking the full rectangle in the bitmap's own format gives the native code a direct
            // pointer and real stride.
            System.Drawing.Imaging.BitmapData bmpData = Gray8.LockBits
            (new Rectangle(0, 0, Gray8.Width, Gray8.Height),
            System.Drawing.Imaging.ImageLockMode.ReadWrite,
            Gray8.PixelFormat);

            FillSectorDll(EnvID, bmpData.Scan0, bmpData.Width, bmpData.Stride, bmpData.Height, Center.X, Center.Y, Radius, StartAngle, EndAngle, Val);
            // Unlocking after the call writes the changes back into the bitmap.
            Gray8.UnlockBits(bmpData);
 
        }
   
        public static void FillButterfly(int EnvID, Bitmap Gray8, PointF Center, float Radius, int Val)
        {
            if (Gray8.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed) return;
            System.Drawing.Imaging.BitmapData bmpData = Gray8.LockBits
            (new Rectangle(0, 0, Gray8.Width, Gray8.Height),
            System.Drawing.Imaging.ImageLockMode.ReadWrite,
            Gray8.PixelFormat);

            FillButterflyDll(EnvID, bmpData.Scan0, bmpData.Width, bmpData.Stride, bmpData.Height, Center.X, Center.Y, Radius, Val);
            Gray8.UnlockBits(bmpData);

        }
        public static void FillSquareButterfly(int EnvID, Bitmap Gray8, PointF Center, float Size, int Val)
        {
            if (Gray8.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed) return;
            System.Drawing.Imaging.BitmapData bmpData = Gray8.LockBits
            (new Rectangle(0, 0, Gray8.Width, Gray8.Height),
            System.Drawing.Imaging.ImageLockMode.ReadWrite,
            Gray8.PixelFormat);

            FillSquareButterflyDll(EnvID, bmpData.Scan0, bmpData.Width, bmpData.Stride, bmpData.Height, Center.X, Center.Y, Size, Val);
            Gray8.UnlockBits(bmpData);

        }
        /// <summary>
        /// Passes the whole locked 8bpp image to the native clear.
        /// </summary>
        public static void clear(Bitmap Gray8)
        {
            if (Gray8.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed) return;
            System.Drawing.Imaging.BitmapData bmpData = Gray8.LockBits
            (new Rectangle(0, 0, Gray8.Width, Gray8.Height),
            System.Drawing.Imaging.ImageLockMode.ReadWrite,
            Gray8.PixelFormat);

            clearDll(bmpData.Scan0, bmpData.Width, bmpData.Stride, bmpData.Height);
            Gray8.UnlockBits(bmpData);

        }
        public static void FillCircle(int EnvID, Bitmap Gray8, PointF Center, float Radius, int FillVal)
        {
            if (Gray8.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed) return;
            System.Drawing.Imaging.BitmapData bmpData = Gray8.LockBits
            (new Rectangle(0, 0, Gray8.Width, Gray8.Height),
            System.Drawing.Imaging.ImageLockMode.ReadWrite,
            Gray8.PixelFormat);
            FillCircleDll(EnvID, bmpData.Scan0, bmpData.Width, bmpData.Stride, bmpData.Height, Center.X, Center.Y, Radius, FillVal);
            Gray8.UnlockBits(bmpData);
        }


        /// <summary>
        /// Same checks and locking as the other Bitmap overloads; LineWidth is an int here as well.
        /// </summary>
        public static void DrawCircle(int EnvID, Bitmap Gray8, PointF Center, float Radius, int LineWidth, int FillVal)
        {
            if (Gray8.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed) return;
            System.Drawing.Imaging.BitmapData bmpData = Gray8.LockBits
            (new Rectangle(0, 0, Gray8.Width, Gray8.Height),
            System.Drawing.Imaging.ImageLockMode.ReadWrite,
            Gray8.PixelFormat);

            DrawCircleDll(EnvID, bmpData.Scan0, bmpData.Width, bmpData.Stride, bmpData.Height, Center.X, Center.Y, Radius, LineWidth, FillVal);
            Gray8.UnlockBits(bmpData);
        }

        /// <summary>
        /// Takes the ellipse as a bounding box and converts it to centre and semi-axes for the
        /// native call.
        /// </summary>
        public static void FillEllipse(int EnvID, Bitmap Gray8, RectangleF OutBox, float Angle, int Val)
        {
            if (Gray8.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed) return;
            System.Drawing.Imaging.BitmapData bmpData = Gray8.LockBits
            (new Rectangle(0, 0, Gray8.Width, Gray8.Height),
            System.Drawing.Imaging.ImageLockMode.ReadWrite,
            Gray8.PixelFormat);

            // OutBox X=10, Y=20, Width=40, Height=10 gives centre (30, 25), A=20 and B=5; Angle is
            // passed on unchanged.
            FillEllipseDll(EnvID, bmpData.Scan0, bmpData.Width, bmpData.Stride, bmpData.Height, OutBox.X + OutBox.Width / 2, OutBox.Y + OutBox.Height / 2,
                OutBox.Width/2, OutBox.Height/2, Angle, Val);
            Gray8.UnlockBits(bmpData);
        }

        /// <summary>
        /// Uses the same bounding-box conversion as FillEllipse, adding the outline width.
        /// </summary>
        public static void DrawEllipse(int EnvID, Bitmap Gray8, RectangleF OutBox, float Angle, float LineWidth, int Val)
        {
            if (Gray8.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed) return;
            System.Drawing.Imaging.BitmapData bmpData = Gray8.LockBits
            (new Rectangle(0, 0, Gray8.Width, Gray8.Height),
            System.Drawing.Imaging.ImageLockMode.ReadWrite,
            Gray8.PixelFormat);

            DrawEllipseDll(EnvID, bmpData.Scan0, bmpData.Width, bmpData.Stride, bmpData.Height, OutBox.X + OutBox.Width / 2, OutBox.Y + OutBox.Height / 2,
                OutBox.Width / 2, OutBox.Height / 2, Angle, LineWidth, Val);
            Gray8.UnlockBits(bmpData);
        }
        /// <summary>
        /// Locks the bitmap and forwards the endpoints with one round-end flag for each end.
        /// </summary>
        public static void DrawLine(int EnvID, Bitmap Gray8, PointF Start, PointF End, float LineWidth, bool RoundEndSP, bool RoundEndEP, int Val)
        {
            if (Gray8.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed) return;
            System.Drawing.Imaging.BitmapData bmpData = Gray8.LockBits
            (new Rectangle(0, 0, Gray8.Width, Gray8.Height),
            System.Drawing.Imaging.ImageLockMode.ReadWrite,
            Gray8.PixelFormat);

            DrawLineDll(EnvID, bmpData.Scan0, bmpData.Width, bmpData.Stride, bmpData.Height, Start.X, Start.Y, End.X, End.Y,
                LineWidth, RoundEndSP, RoundEndEP, Val);
            Gray8.UnlockBits(bmpData);
        }

        public static void DrawArc(int EnvID, Bitmap Gray8, PointF Center, float Radius, float StartAngle, float EndAngle,
            float LineWidth, bool RoundEnd, int Val)
        {
            if (Gray8.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed) return;
            System.Drawing.Imaging.BitmapData bmpData = Gray8.LockBits
            (new Rectangle(0, 0, Gray8.Width, Gray8.Height),
            System.Drawing.Imaging.ImageLockMode.ReadWrite,
            Gray8.PixelFormat);

            DrawArcDll(EnvID, bmpData.Scan0, bmpData.Width, bmpData.Stride, bmpData.Height, Center.X, Center.Y, 
                Radius, StartAngle, EndAngle, LineWidth, RoundEnd, Val);
            Gray8.UnlockBits(bmpData);
        }

        /// <summary>
        /// Argument order is reordered to the native RoundBend-then-LineWidth layout, as in the
        /// raw-pointer overload.
        /// </summary>
        public static void DrawRectangle(int EnvID, Bitmap Gray8, RectangleF Rect, float Angle, float LineWidth,  bool RoundBend, int Val)
        {
            if (Gray8.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed) return;
            System.Drawing.Imaging.BitmapData bmpData = Gray8.LockBits
            (new Rectangle(0, 0, Gray8.Width, Gray8.Height),
            System.Drawing.Imaging.ImageLockMode.ReadWrite,
            Gray8.PixelFormat);

            DrawRectangleDll(EnvID, bmpData.Scan0, bmpData.Width, bmpData.Stride, bmpData.Height, Rect.X, Rect.Y, Rect.Width, Rect.Height, Angle, RoundBend, LineWidth, Val);
            Gray8.UnlockBits(bmpData);
        }
        /// <summary>
        /// Same as the raw-pointer DrawPath, run inside the bitmap lock.
        /// </summary>
        public static void DrawPath(int EnvID, Bitmap Gray8, PointF[] Verts, float LineWidth, bool RoundBend, bool RoundEnd, int Val)
        {
            if (Gray8.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed) return;
            System.Drawing.Imaging.BitmapData bmpData = Gray8.LockBits
            (new Rectangle(0, 0, Gray8.Width, Gray8.Height),
            System.Drawing.Imaging.ImageLockMode.ReadWrite,
            Gray8.PixelFormat);
            // The vertex array is built while the bitmap is already locked; the unlock follows the
            // native call.
            float[] pfVerts = new float[Verts.Length * 2];
            for (int i = 0; i < Verts.Length; i++)
            {
                pfVerts[i * 2] = Verts[i].X;
                pfVerts[i * 2 + 1] = Verts[i].Y;
            }
            DrawPathDll(EnvID, bmpData.Scan0, bmpData.Width, bmpData.Stride, bmpData.Height, pfVerts, Verts.Length, LineWidth, RoundBend, RoundEnd, Val);
            Gray8.UnlockBits(bmpData);
        }

        

        /// <summary>
        /// Locks the 8bpp bitmap and forwards the rectangle, angle and value to the native
        /// FillRectangle.
        /// </summary>
        public static void FillRectangle(int EnvID, Bitmap Gray8, RectangleF Rect, float Angle, int Val)
        {
            if (Gray8.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed) return;
            System.Drawing.Imaging.BitmapData bmpData = Gray8.LockBits
            (new Rectangle(0, 0, Gray8.Width, Gray8.Height),
            System.Drawing.Imaging.ImageLockMode.ReadWrite,
            Gray8.PixelFormat);

            FillRectangleDll(EnvID, bmpData.Scan0, bmpData.Width, bmpData.Stride, bmpData.Height, Rect.X, Rect.Y, Rect.Width, Rect.Height, Angle, Val);
            Gray8.UnlockBits(bmpData);
        }

        public static void FillDiamond(int EnvID, Bitmap Gray8, RectangleF Rect, float Angle, int Val)
        {
            if (Gray8.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed) return;
            System.Drawing.Imaging.BitmapData bmpData = Gray8.LockBits
            (new Rectangle(0, 0, Gray8.Width, Gray8.Height),
            System.Drawing.Imaging.ImageLockMode.ReadWrite,
            Gray8.PixelFormat);

            FillDiamondDll(EnvID, bmpData.Scan0, bmpData.Width, bmpData.Stride, bmpData.Height, Rect.X, Rect.Y, Rect.Width, Rect.Height, Angle, Val);
            Gray8.UnlockBits(bmpData);
        }
        /// <summary>
        /// Flattens Verts while the bitmap is locked and fills the polygon through FillPath1.
        /// </summary>
        public static void FillPath(int EnvID, Bitmap Gray8, PointF[] Verts, int Val)
        {
            if (Gray8.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed) return;
            System.Drawing.Imaging.BitmapData bmpData = Gray8.LockBits
            (new Rectangle(0, 0, Gray8.Width, Gray8.Height),
            System.Drawing.Imaging.ImageLockMode.ReadWrite,
            Gray8.PixelFormat);
            float[] pfVerts = new float[Verts.Length * 2];
            for (int i = 0; i < Verts.Length; i++)
            {
                pfVerts[i * 2] = Verts[i].X;
                pfVerts[i * 2 + 1] = Verts[i].Y;
            }
            FillPathDll(EnvID, bmpData.Scan0, bmpData.Width, bmpData.Stride, bmpData.Height, pfVerts, Verts.Length, Val);
            Gray8.UnlockBits(bmpData);
        }
        /// <summary>
        /// Locks an 8bpp bitmap and delegates to the raw-pointer FillPathGroup, which allocates,
        /// fills and frees the path blocks.
        /// </summary>
        public static void FillPathGroup(int EnvID, Bitmap Gray8, PointF[][] PathsVerts, byte[] Positive, int Val)
        {
            // The length check runs before LockBits, so a mismatch returns without locking the
            // bitmap.
            if (PathsVerts.Length != Positive.Length) return;
            if (Gray8.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed) return;
            System.Drawing.Imaging.BitmapData bmpData = Gray8.LockBits
            (new Rectangle(0, 0, Gray8.Width, Gray8.Height),
            System.Drawing.Imaging.ImageLockMode.ReadWrite,
            Gray8.PixelFormat);

            // The delegated call checks the lengths again; they already match at this point, so
            // the fill proceeds.
            FillPathGroup(EnvID, bmpData.Scan0, bmpData.Width, bmpData.Stride, bmpData.Height, PathsVerts, Positive, Val);
            Gray8.UnlockBits(bmpData);
        }

    }
}
