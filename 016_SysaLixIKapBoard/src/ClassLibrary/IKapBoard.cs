using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SysaLix.IKapBoard.ClassLibrary
{
    /// <summary>
    /// P/Invoke entry points into IKapBoard.dll, all using stdcall. Most calls return 1 on success
    /// (IK_RTN_OK).
    /// </summary>
    internal class IKapBoard
    {
        public IKapBoard() { }

        /// <summary>
        /// Get boards information by type.
        /// </summary>
        /// <param name="resourceType"></param>
        /// <param name="resourceCount">number of resource found</param>
        /// <returns></returns>
        [DllImport("IKapBoard.dll", CallingConvention = CallingConvention.StdCall)]
        internal static extern int IKapGetBoardCount(uint resourceType, ref uint resourceCount);


        /// <summary>
        /// Get board name by type and index.
        /// </summary>
        /// <param name="resourceType"></param>
        /// <param name="resourceIndex"></param>
        /// <param name="resourceName"></param>
        /// <param name="resourceNameSize">resource name size.</param>
        /// <returns></returns>
        [DllImport("IKapBoard.dll", CallingConvention = CallingConvention.StdCall)]
        internal static extern int IKapGetBoardName(uint resourceType,
            uint resourceIndex, StringBuilder resourceName,
            ref uint resourceNameSize);

        /// <summary>
        /// Open boards by type and index.
        /// </summary>
        /// <param name="resourceType"></param>
        /// <param name="resourceIndex"></param>
        /// <returns>the handle of the corresponding board .</returns>
        [DllImport("IKapBoard.dll", CallingConvention = CallingConvention.StdCall)]
        internal static extern IntPtr IKapOpen(uint resourceType, uint resourceIndex);

        /// <summary>
        /// Open boards by CXP Info.
        /// </summary>
        /// <param name="resourceType"></param>
        /// <param name="resourceIndex"></param>
        /// <param name="info">the information of the CXP board.</param>
        /// <returns></returns>
        [DllImport("IKapBoard.dll", CallingConvention = CallingConvention.StdCall)]
        internal static extern IntPtr IKapOpenCXP(uint resourceType, uint resourceIndex, IKAP_CXP_BOARD_INFO info);

        /// <summary>
        /// close the board
        /// </summary>
        [DllImport("IKapBoard.dll", CallingConvention = CallingConvention.StdCall)]
        internal static extern int IKapClose(IntPtr hDev);


        /// <summary>
        /// Loads the board settings from a configuration file into an open device.
        /// </summary>
        [DllImport("IKapBoard.dll", CallingConvention = CallingConvention.StdCall)]
        internal static extern int IKapLoadConfigurationFromFile(IntPtr hDev, string lpFileName);

        /// <summary>
        /// Writes the current board settings of an open device to a file.
        /// </summary>
        [DllImport("IKapBoard.dll", CallingConvention = CallingConvention.StdCall)]
        internal static extern int IKapSaveConfigurationToFile(IntPtr hDev, string lpFileName);

        /// <summary>
        /// Set parameter value of the frame grabber
        /// </summary>
        /// <param name="uType">node type</param>
        /// <param name="nValue">integer value of the node</param>
        /// <returns>execution result</returns>
        [DllImport("IKapBoard.dll", CallingConvention = CallingConvention.StdCall)]
        internal static extern int IKapSetInfo(IntPtr hDev, uint uType, int nValue);

        /// <summary>
        /// Get parameter value of frame grabber
        /// </summary>
        /// <param name="uType">node type</param>
        /// <param name="npValue">an integer pointer to the node</param >
        /// <returns>execution result</returns>
        [DllImport("IKapBoard.dll", CallingConvention = CallingConvention.StdCall)]
        internal static extern int IKapGetInfo(IntPtr hDev, uint uType, ref int npValue);

        /// <summary>
        /// Register callback function to the grabber
        /// </summary>
        /// <param name="hDev">device handle</param>
        /// <param name="uEventType">event type to register</param>
        /// <param name="fEventFunc">pointer of callback function for event</param>
        /// <param name="pParam">context pointer of callback function for event</param>
        /// <returns>execution result</returns>
        [DllImport("IKapBoard.dll", CallingConvention = CallingConvention.StdCall)]
        internal static extern int IKapRegisterCallback(IntPtr hDev,
            uint uEventType, IntPtr fEventFunc, IntPtr pParam);

        /// <summary>
        /// Unregister callback function to the grabber
        /// </summary>
        /// <param name="hDev">device handle</param>
        /// <param name="uEventType">event type to register</param>
        /// <returns>execution result</returns>
        [DllImport("IKapBoard.dll", CallingConvention = CallingConvention.StdCall)]
        internal static extern int IKapUnRegisterCallback(IntPtr hDev,
            uint uEventType);
            

        /// <summary>
        /// Start grabbing on the grabber
        /// </summary>
        /// <param name="hDev">device handle</param>
        /// <param name="nFrameCount">grab frame number, if =0xFFFFFFFF, grab continuously</param>
        /// <returns>execution result</returns>	
        [DllImport("IKapBoard.dll", CallingConvention = CallingConvention.StdCall)]
        internal static extern int IKapStartGrab(IntPtr hDev, [MarshalAs(UnmanagedType.I4)] int nFrameCount);

        /// <summary>
        /// Stop grabbing on the grabber
        /// </summary>
        /// <param name="hDev">device handle</param>
        /// <returns>execution result</returns>
        [DllImport("IKapBoard.dll", CallingConvention = CallingConvention.StdCall)]
        internal static extern int IKapStopGrab(IntPtr hDev);

        /// <summary>
        /// Wait grab end on the grabber.
        /// </summary>
        /// <param name="hDev">device handle</param>
        /// <returns>execution result</returns>
        [DllImport("IKapBoard.dll", CallingConvention = CallingConvention.StdCall)]
        internal static extern int IKapWaitGrab(IntPtr hDev);


        /// <summary>
        /// Clear all buffers in the grabber
        /// </summary>
        /// <param name="hDev">device handle</param>
        /// <returns>execution result</returns>
        [DllImport("IKapBoard.dll", CallingConvention = CallingConvention.StdCall)]
        internal static extern int IKapClearGrab(IntPtr hDev);

        /// <summary>
        /// Get buffer address of a board
        /// </summary>
        /// <param name="hDev">device handle</param>
        /// <param name="nFrameNum">frame buffer index</param>
        /// <param name="pAddress">pointer of user buffer</param>
        /// <returns>execution result</returns>
        [DllImport("IKapBoard.dll", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I4)]
        internal static extern int IKapGetBufferAddress(IntPtr hDev,
            [MarshalAs(UnmanagedType.I4)] int nFrameNum, ref IntPtr pAddress);

        /// <summary>
        /// Set frame buffer of a board-use in multi-board AOI
        /// </summary>
        /// <param name="hDev">device handle</param>
        /// <param name="nFrameNum">frame buffer index</param>
        /// <param name="pAddress">pointer of user buffer</param>
        /// <returns>execution result</returns>
        [DllImport("IKapBoard.dll", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I4)]
        internal static extern int IKapSetBufferAddress(IntPtr hDev,
            [MarshalAs(UnmanagedType.I4)] int nFrameNum, IntPtr pAddress);

        /// <summary>
        /// Get bus addresses of frame grabber buffers.
        /// </summary>
        /// <param name="hDev">device handle</param>
        /// <param name="nFrameNum">frame buffer index</param>
        /// <param name="pBusAddress">pointer of frame buffer bus-address</param>
        /// <returns>execution result</returns>
        [DllImport("IKapBoard.dll", CallingConvention = CallingConvention.StdCall)]
        internal static extern int IKapGetBufferBusAddress(IntPtr hDev,
            [MarshalAs(UnmanagedType.I4)] int nFrameNum,
            // IKAP_BUS_MEMORY* 
            IntPtr pBusAddress);

        /// <summary>
        /// Set bus address of frame grabber buffers.
        /// </summary>
        /// <param name="hDev">device handle</param>
        /// <param name="nFrameNum">frame buffer index</param>
        /// <param name="BusAddress">frame buffer bus-address</param>
        /// <returns>execution result</returns>
        [DllImport("IKapBoard.dll", CallingConvention = CallingConvention.StdCall)]
        internal static extern int IKapSetBufferBusAddress(IntPtr hDev,
            [MarshalAs(UnmanagedType.I4)] int nFrameNum,
            // IKAP_BUS_MEMORY& 
            IKAP_BUS_MEMORY BusAddress);


        /// <summary>
        /// Read buffer status of the grabber
        /// </summary>
        /// <param name="hDev">device handle</param>
        /// <param name="nFrameNum">frame buffer index</param>
        /// <param name="pIKapBufferStatus">IKAPBUFFERSTATUS*</param>
        /// <returns>execution result</returns>
        [DllImport("IKapBoard.dll", CallingConvention = CallingConvention.StdCall)]
        internal static extern int IKapGetBufferStatus(IntPtr hDev,
            [MarshalAs(UnmanagedType.I4)] int nFrameNum,
            ref IKAPBUFFERSTATUS pIKapBufferStatus);


        /// <summary>
        /// Read buffer status-extend
        /// </summary>
        /// <param name="hDev">device handle</param>
        /// <param name="nFrameNum">frame buffer index</param>
        /// <param name="pIKapBufferStatus">IKAPBUFFERSTATUSEX</param>
        /// <returns>execution result</returns>
        [DllImport("IKapBoard.dll", CallingConvention = CallingConvention.StdCall)]
        internal static extern int IKapGetBufferStatusEx(IntPtr hDev,
            [MarshalAs(UnmanagedType.I4)] int nFrameNum, ref IKAPBUFFERSTATUSEX pIKapBufferStatus);

        /// <summary>
        /// Release Buffer
        /// </summary>
        /// <param name="hDev">device handle</param>
        /// <param name="nFrameNum">frame buffer index</param>
        /// <returns>execution result</returns>
        [DllImport("IKapBoard.dll", CallingConvention = CallingConvention.StdCall)]
        internal static extern int IKapReleaseBuffer(IntPtr hDev,
            [MarshalAs(UnmanagedType.I4)] int nFrameNum);


        /// <summary>
        /// Get camera status
        /// </summary>
        /// <param name="hDev">device handle</param>
        /// <param name="npValue">returns IKCameraStopped, IKCameraRuning, IKCameraStopping.</param>
        /// <returns>execution result</returns>
        [DllImport("IKapBoard.dll", CallingConvention = CallingConvention.StdCall)]
        internal static extern int IKapGetCameraStatus(IntPtr hDev, ref int npValue);

        /// <summary>
        /// Get detail error information.
        /// </summary>
        /// <param name="pIKapErrorInfo">detail error information.</param>
        /// <param name="bErrorReset">whether to reset the error</param>
        /// <returns>execution result</returns>
        [DllImport("IKapBoard.dll", CallingConvention = CallingConvention.StdCall)]
        internal static extern int IKapGetLastError(ref IKAPERRORINFO pIKapErrorInfo, bool bErrorReset);

        /// <summary>
        /// Get serial port number
        /// </summary>
        /// <param name="hDev">device handle</param>
        /// <param name="npPortNumber">serial port number</param>
        /// <returns>execution result</returns>
        [DllImport("IKapBoard.dll", CallingConvention = CallingConvention.StdCall)]
        internal static extern int IKapGetSerialPort(IntPtr hDev, ref int npPortNumber);

        /// <summary>
        /// Get the current frame rate of camera
        /// </summary>
        /// <param name="hDev">device handle</param>
        /// <param name="dpFrameRate">current frame rate</param>
        /// <returns>execution result</returns>
        [DllImport("IKapBoard.dll", CallingConvention = CallingConvention.StdCall)]
        internal static extern int IKapGetFrameRate(IntPtr hDev, ref double dpFrameRate);

        /// <summary>
        /// Save frame buffer data to file
        /// </summary>
        /// <param name="hDev">device handle</param>
        /// <param name="nFrameNum">frame buffer index</param>
        /// <param name="fileName">file name to save</param>
        /// <returns>execution result</returns>
        [DllImport("IKapBoard.dll", CallingConvention = CallingConvention.StdCall)]
        internal static extern int IKapSaveBuffer(IntPtr hDev,
            [MarshalAs(UnmanagedType.I4)] int nFrameNum,
            [MarshalAs(UnmanagedType.LPStr)] string fileName,
            [MarshalAs(UnmanagedType.I4)] int nFlag = 0);

        /// <summary>
        /// Load frame buffer data from file
        /// </summary>
        /// <param name="hDev">device handle</param>
        /// <param name="nFrameNum">frame buffer index</param>
        /// <param name="fileName">file name to load</param>
        /// <returns>execution result</returns>
        [DllImport("IKapBoard.dll", CallingConvention = CallingConvention.StdCall)]
        internal static extern int IKapLoadBuffer(IntPtr hDev,
            [MarshalAs(UnmanagedType.I4)] int nFrameNum,
            [MarshalAs(UnmanagedType.LPStr)] string fileName);

        /// <summary>
        /// Write camera register.
        /// </summary>
        /// <param name="hDev"></param>
        /// <param name="addr">address</param>
        /// <param name="data">data</param>
        /// <returns></returns>
        [DllImport("IKapBoard.dll", CallingConvention = CallingConvention.StdCall)]
        internal static extern int IKapWriteRegister(IntPtr hDev, uint addr, uint data);

        /// <summary>
        /// Read camera register.
        /// </summary>
        /// <param name="hDev"></param>
        /// <param name="addr">address</param>
        /// <param name="data">data</param>
        /// <returns></returns>

        [DllImport("IKapBoard.dll", CallingConvention = CallingConvention.StdCall)]
        internal static extern int IKapReadRegister(IntPtr hDev, uint addr, ref uint data);

        /// <summary>
        /// Must match the native struct layout field for field, because it is passed by ref to
        /// IKapGetBufferStatus.
        /// </summary>
        internal struct IKAPBUFFERSTATUS
        {
            internal uint uFull;
            internal uint uEmpty;
            internal uint uTransfer;
            internal uint uOverflow;
            /// <summary>
            /// Number of lines received so far into this buffer.
            /// </summary>
            internal uint uLineNum;
        }

        /// <summary>
        /// Extended status. The 60-element reserved array must stay at this size so the native
        /// layout matches.
        /// </summary>
        internal struct IKAPBUFFERSTATUSEX
        {
            internal uint uFull;
            internal uint uEmpty;
            internal uint uTransfer;
            internal uint uOverflow;
            internal uint uLineNum;
            internal ulong uCompressSize;
            internal ulong uTimestamp;
            internal double dFrameRate;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 60)]
            internal uint[] Reserved;
        }

        /// <summary>
        /// Filled by IKapGetLastError.
        /// </summary>
        internal struct IKAPERRORINFO
        {
            internal uint uBoardType;
            internal uint uBoardIndex;
            internal uint uErrorCode;
        }

        /// <summary>
        /// Passed by value to IKapSetBufferBusAddress; the field order and sizes must match the
        /// native struct.
        /// </summary>
        internal struct IKAP_BUS_MEMORY
        {
            internal ulong BusAddress;
            internal uint Size;
            private IntPtr UserPointer;
        }

        /// <summary>
        /// Passed by value to IKapOpenCXP. The fixed array sizes of 7 and 252 define the struct
        /// size and must not change.
        /// </summary>
        internal struct IKAP_CXP_BOARD_INFO
        {
            internal uint BoardIndex;
            internal uint MasterPort;
            internal uint SlaveCount;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
            internal uint[] SlavePort;
            internal uint CameraIndex;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 252)]
            internal byte[] Reserved;
        }
    }
}
