using System;

namespace SysaLix.IKapBoard.ClassLibrary
{
    enum BayerPattern
    {
        IKP_BAYER_PATTERN_VAL_NULL,
        IKP_BAYER_PATTERN_VAL_BGGR,
        IKP_BAYER_PATTERN_VAL_RGGB,
        IKP_BAYER_PATTERN_VAL_GBRG,
        IKP_BAYER_PATTERN_VAL_GRBG,
    }

    /// <summary>
    /// Resource type passed to IKapGetBoardCount and IKapOpen.
    /// </summary>
    enum BoardType : uint
    {
        IKBoardUnknown = 0xFFFFFFFF,
        IKBoardALL = 0,
        IKBoardUSB30 = 1,
        IKBoardPCIE = 2
    }

    /// <summary>Node type of BoardSyncOutputSource.</summary>
    enum BoardSyncOutputSource
    {
        ///<summary>Default output is fixed zero.</summary>
        IKP_BOARD_SYNC_OUTPUT_SOURCE_VAL_NOT_USE = 0,

        ///<summary>Output value inner trigger control,Controlled by IKP_BOARD_SYNC_TRIGGER_MODE.</summary>
        IKP_BOARD_SYNC_OUTPUT_SOURCE_VAL_INTERNAL = 1,

        ///<summary>Output value is GeneralInput1.</summary>
        IKP_BOARD_SYNC_OUTPUT_SOURCE_VAL_GENERAL_INPUT1 = 2,

        ///<summary>Output value is GeneralInput2.</summary>
        IKP_BOARD_SYNC_OUTPUT_SOURCE_VAL_GENERAL_INPUT2 = 3,

        ///<summary>Output value is shaft Encoder 1.</summary>
        IKP_BOARD_SYNC_OUTPUT_SOURCE_VAL_SHAFT_ENCODER1 = 4,

        ///<summary>Output value is Integration Signal 1.</summary>
        IKP_BOARD_SYNC_OUTPUT_SOURCE_VAL_INTEGRATION_SIGNAL1 = 5,

        ///<summary>Output value is Integration Signal 2.</summary>
        IKP_BOARD_SYNC_OUTPUT_SOURCE_VAL_INTEGRATION_SIGNAL2 = 6,

        ///<summary>Output value is Stroble Signal 1.</summary>
        IKP_BOARD_SYNC_OUTPUT_SOURCE_VAL_STROBLE_SIGNAL1 = 7,

        ///<summary>Output value is BoardSync1.</summary>
        IKP_BOARD_SYNC_OUTPUT_SOURCE_VAL_BOARD_SYNC1 = 8,

        ///<summary>Output value is BoardSync2.</summary>
        IKP_BOARD_SYNC_OUTPUT_SOURCE_VAL_BOARD_SYNC2 = 9,
    }


    /// <summary>Node type of BoardSyncTriggerMode.</summary>
    enum BoardSyncTriggerMode
    {
        ///<summary>IKP_BOARD_SYNC_TRIGGER_MODE_VAL_EDGE.</summary>
        IKP_BOARD_SYNC_TRIGGER_MODE_VAL_EDGE = 0,

        ///<summary>IKP_BOARD_SYNC_TRIGGER_MODE_VAL_LEVEL.</summary>
        IKP_BOARD_SYNC_TRIGGER_MODE_VAL_LEVEL = 1,
    }



    /// <summary> Node type of BoardTriggerMode.</summary>
    /// <remarks>IKP_BOARD_TRIGGER_MODE choose inner trigger or extername trigger. When using inner trigger ,if frameperiod set enough long, frame lost will no appear.When using external trigger, line period may long or short to appear frame lost. The frame lost will always appear.</remarks>
    public enum BoardTriggerMode
    {
        IKP_BOARD_TRIGGER_MODE_VAL_INNER = 0,

        /// <summary>
        /// Default used by CameraConfiguration.
        /// </summary>
        IKP_BOARD_TRIGGER_MODE_VAL_OUTTER = 1,

        /// <summary>
        /// The names the image-grab server's work modes use: free run is the inner trigger, the
        /// encoder-triggered mode the outer one.
        /// </summary>
        FreeRun = IKP_BOARD_TRIGGER_MODE_VAL_INNER,
        OpticalEncoder = IKP_BOARD_TRIGGER_MODE_VAL_OUTTER
    }

    /// <summary>Node type of BoardTriggerSource.</summary>
    enum BoardTriggerSource
    {
        ///<summary>IKP_BOARD_TRIGGER_SOURCE_VAL_GENERAL_INPUT1.</summary>
        IKP_BOARD_TRIGGER_SOURCE_VAL_GENERAL_INPUT1,

        ///<summary>IKP_BOARD_TRIGGER_SOURCE_VAL_GENERAL_INPUT2.</summary>
        IKP_BOARD_TRIGGER_SOURCE_VAL_GENERAL_INPUT2,

        ///<summary>IKP_BOARD_TRIGGER_SOURCE_VAL_SHAFT_ENCODER1.</summary>
        IKP_BOARD_TRIGGER_SOURCE_VAL_SHAFT_ENCODER1,

        ///<summary>IKP_BOARD_TRIGGER_SOURCE_VAL_BOARD_SYNC1.</summary>
        IKP_BOARD_TRIGGER_SOURCE_VAL_BOARD_SYNC1,

        ///<summary>IKP_BOARD_TRIGGER_SOURCE_VAL_BOARD_SYNC2.</summary>
        IKP_BOARD_TRIGGER_SOURCE_VAL_BOARD_SYNC2,

        ///<summary>IKP_BOARD_TRIGGER_SOURCE_VAL_INNER_TRIGGER.</summary>
        IKP_BOARD_TRIGGER_SOURCE_VAL_INNER_TRIGGER,

        ///<summary>IKP_BOARD_TRIGGER_SOURCE_VAL_SOFTWARE.</summary>
        IKP_BOARD_TRIGGER_SOURCE_VAL_SOFTWARE,

        ///<summary>IKP_BOARD_TRIGGER_SOURCE_VAL_INTEGRATION_SIGNAL_1.</summary>
        IKP_BOARD_TRIGGER_SOURCE_VAL_INTEGRATION_SIGNAL_1,

        ///<summary>IKP_BOARD_TRIGGER_SOURCE_VAL_INTEGRATION_SIGNAL_2.</summary>
        IKP_BOARD_TRIGGER_SOURCE_VAL_INTEGRATION_SIGNAL_2
    }


    /// <summary>Node type of CCSource.</summary>
    enum CCSource
    {
        ///<summary>IKP_CC_SOURCE_VAL_NOT_USE.</summary>
        IKP_CC_SOURCE_VAL_NOT_USE,

        ///<summary>IKP_CC_SOURCE_VAL_INTEGRATION_SIGNAL1.</summary>
        IKP_CC_SOURCE_VAL_INTEGRATION_SIGNAL1,

        ///<summary>IKP_CC_SOURCE_VAL_INTEGRATION_SIGNAL2.</summary>
        IKP_CC_SOURCE_VAL_INTEGRATION_SIGNAL2,

        ///<summary>IKP_CC_SOURCE_VAL_LOW.</summary>
        IKP_CC_SOURCE_VAL_LOW,

        ///<summary>IKP_CC_SOURCE_VAL_HIGH.</summary>
        IKP_CC_SOURCE_VAL_HIGH,

        ///<summary>IKP_CC_SOURCE_VAL_SOFTWARE.</summary>
        IKP_CC_SOURCE_VAL_SOFTWARE,

        ///<summary>IKP_CC_SOURCE_VAL_GENERAL_INPUT1.</summary>
        IKP_CC_SOURCE_VAL_GENERAL_INPUT1,

        ///<summary>IKP_CC_SOURCE_VAL_GENERAL_INPUT2.</summary>
        IKP_CC_SOURCE_VAL_GENERAL_INPUT2,

        ///<summary>IKP_CC_SOURCE_VAL_BOARD_SYNC1.</summary>
        IKP_CC_SOURCE_VAL_BOARD_SYNC1,

        ///<summary>IKP_CC_SOURCE_VAL_BOARD_SYNC2.</summary>
        IKP_CC_SOURCE_VAL_BOARD_SYNC2,

        ///<summary>IKP_CC_SOURCE_VAL_STROBE.</summary>
        IKP_CC_SOURCE_VAL_STROBE
    }

    /// <summary>Node type of CLSignalEnhanceMode.</summary>
    enum CLSignalEnhanceMode
    {
        ///<summary>IKP_CL_SIGNAL_ENHANCE_MODE_OFF.</summary>
        IKP_CL_SIGNAL_ENHANCE_MODE_OFF = 0x0,

        ///<summary>IKP_CL_SIGNAL_ENHANCE_MODE_ON.</summary>
        IKP_CL_SIGNAL_ENHANCE_MODE_ON = 0x3
    }

    /// <summary>Node type of CXPFirmwareType.</summary>
    enum CXPFirmwareType
    {
        ///<summary>IKP_CXP_FIRMWARE_TYPE_1_CAMERA.</summary>
        IKP_CXP_FIRMWARE_TYPE_1_CAMERA = 0,

        ///<summary>IKP_CXP_FIRMWARE_TYPE_2_CAMERA.</summary>
        IKP_CXP_FIRMWARE_TYPE_2_CAMERA = 1
    }

    /// <summary>Node type of CXPTestImage.</summary>
    enum CXPTestImage
    {
        ///<summary>Set test image off.</summary>
        IKP_CXP_TEST_IMAGE_OFF = 0,

        ///<summary>Set test image 1,this is fixed mode,not rising even line.</summary>
        IKP_CXP_TEST_IMAGE_1 = 1,

        ///<summary>Set test image 2,this is rising even line mode.</summary>
        IKP_CXP_TEST_IMAGE_2 = 2
    }

    /// <summary>Node type of CXPTriggerOutput.</summary>
    enum CXPTriggerOutput
    {
        ///<summary>Set trigger id don't care about trigger output.</summary>
        IKP_CXP_TRIGGER_OUTPUT_NO = 0,

        ///<summary>Set trigger id follow IKP_INTEGRATION_TRIGGER_OUTPUT_1.</summary>
        IKP_CXP_TRIGGER_OUTPUT_INTEGRATION_SIGNAL1 = 1,

        ///<summary>Set trigger id follow IKP_INTEGRATION_TRIGGER_OUTPUT_2.</summary>
        IKP_CXP_TRIGGER_OUTPUT_INTEGRATION_SIGNAL2 = 2
    }

    /// <summary>Notification enabled on the legacy API.</summary>
    [Flags]
    enum CallBackEvents :uint
    {
        ///<summary>Call back when grab start.</summary>
        IKEvent_GrabStart = 0x0,

        ///<summary>Call back when frame end.</summary>
        IKEvent_FrameReady = 0x1,

        ///<summary>Call back when grab stopped. </summary>
        IKEvent_GrabStop = 0x2,

        ///<summary>Call back when frame lost.When user buffer is not enough, it will be call back.</summary>
        IKEvent_FrameLost = 0x3,

        ///<summary>Call back when grab timeout, It only works well for AreaScan camera.</summary>
        IKEvent_TimeOut = 0x4,

        ///<summary>Call back when pixelclock status is normal.</summary>
        IKEvent_PixelClock = 0x5,

        ///<summary>Call back when pixelclock status is abnormal.</summary>
        IKEvent_No_PixelClock = 0x6,

        ///<summary>Call back when External trigger is ignored,because still in grab.</summary>
        IKEvent_External_Trigger_Ignored = 0x7,

        ///<summary>Call back when OverCurrent opccurred.</summary>
        IKEvent_CXP_Over_Current_Protection = 0x8,

        ///<summary>Call back when CRC check error.</summary>
        IKEvent_CXP_CRC_Check_Error = 0x9,

        ///<summary>Call back when Transfer error.</summary>
        IKEvent_CXP_Transfer_Error = 0xa,

        ///<summary>Call back when line timeout.</summary>
        IKEvent_Line_Timeout = 0xb,

        ///<summary>Call back when incomplete frame.</summary>
        IKEvent_CXP_Incomplete_Frame = 0xc,

        ///<summary>Call back when grab, this event is for grabline mode.</summary>
        IKEvent_GrabLine = 0x100000,

        ///<summary>Call back when grab line end, this event is for grabline mode.</summary>
        IKEvent_GrabLineEnd = 0x200000,

        ///<summary>Call back when physical input falling edge.</summary>
        IKEvent_INPUT_FALLING_EDGE = 0x400000,

        ///<summary>Call back when physical input rising edge.</summary>
        IKEVENT_INPUT_RISING_EDGE = 0x800000,

        ///<summary>Call back when camera frame valid active.</summary>
        IKEvent_Start_Of_Frame = 0x1000000,

        ///<summary>Call back when camera frame valid deactive.</summary>
        IKEvent_End_Of_Frame = 0x2000000,

        ///<summary>Call back when the end of each transfer group.</summary>
        IKEvent_End_Of_Transfer = 0x4000000
    }


    /// <summary>Node type of DataFormat.</summary>
    enum DataFormat
    {
        /// <summary>
        /// Each value equals its bit depth per pixel.
        /// </summary>
        IKP_DATA_FORMAT_VAL_8Bit = 8,

        IKP_DATA_FORMAT_VAL_10Bit = 10,

        IKP_DATA_FORMAT_VAL_12Bit = 12,

        IKP_DATA_FORMAT_VAL_14Bit = 14,

        IKP_DATA_FORMAT_VAL_16Bit = 16
    }

    /// <summary>Node type of FPGAExternalTriggerTimeout.</summary>
    enum FPGAExternalTriggerTimeout : uint
    {     
        ///<summary>IKP_FPGA_EXTERNAL_TRIGGER_TIMEOUT_MIN.</summary>
        IKP_FPGA_EXTERNAL_TRIGGER_TIMEOUT_MIN = 8,

        /// <summary>IKP_FPGA_EXTERNAL_TRIGGER_TIMEOUT_MAX.</summary>
        IKP_FPGA_EXTERNAL_TRIGGER_TIMEOUT_MAX = 0xFFFFFFFF,
    }

    /// <summary>Node type of FrameAutoClear.</summary>
    enum FramAutoClear
    {
        /// <summary>
        /// Values written to the frame auto clear node through IKapSetInfo.
        /// </summary>
        IKP_FRAME_AUTO_CLEAR_VAL_DISABLE = 0,       

        IKP_FRAME_AUTO_CLEAR_VAL_ENABLE = 1
    }

    /// <summary>Node type of FrameTransferMode.</summary>
    enum FrameTransferMode
    {
        ///<summary>Set transfer mode is synchronous.</summary>
        IKP_FRAME_TRANSFER_SYNCHRONOUS = 0,

        ///<summary>Set transfer mode is asynchronous</summary>
        IKP_FRAME_TRANSFER_ASYNCHRONOUS = 1,

        ///<summary> Set transfer mode is synchronousNextEmptyWithProtect.</summary>
        IKP_FRAME_TRANSFER_SYNCHRONOUS_NEXT_EMPTY_WITH_PROTECT = 2
    }



    /// <summary>Node type of generic input minimum width.</summary>
    enum GeneralInputMinWidth
    {
        ///<summary>Set minimum width to 50 ns.</summary>
        IKP_GENERAL_INPUT_MIN_WIDTH_VAL_MINIMUM = 50
    }

    /// <summary>Node type of GeneralInputPolarity.</summary>
    enum GeneralInputPolarity
    {
        /// <summary>
        /// Values written to the input polarity node through IKapSetInfo.
        /// </summary>
        IKP_GENERAL_INPUT_POLARITY_VAL_HIGH = 0,

        IKP_GENERAL_INPUT_POLARITY_VAL_LOW = 1
    }

    /// <summary>Node type of GeneralInputProtectMode.</summary>
    enum GeneralInputProtectMode
    {
        /// <summary>
        /// Values written to the input protect mode node through IKapSetInfo.
        /// </summary>
        IKP_GENERAL_INPUT_PROTECT_MODE_VAL_NOT_USE = 0,

        IKP_GENERAL_INPUT_PROTECT_MODE_VAL_DELETE = 1,

        IKP_GENERAL_INPUT_PROTECT_MODE_VAL_MEMORIZE = 2
    }

    /// <summary>Node type of GeneralInputSampleMode.</summary>
    enum GeneralInputSampleMode
    {
        /// <summary>
        /// Values written to the input sample mode node through IKapSetInfo.
        /// </summary>
        IKP_GENERAL_INPUT_SAMPLE_MODE_VAL_ACTIVE_HIGH = 0,

        IKP_GENERAL_INPUT_SAMPLE_MODE_VAL_ACTIVE_LOW = 1,

        IKP_GENERAL_INPUT_SAMPLE_MODE_VAL_RISING_EDGE = 2,

        IKP_GENERAL_INPUT_SAMPLE_MODE_VAL_FALLING_EDGE = 3
    }

    /// <summary>
    /// Return codes from the driver. IK_RTN_OK and IKStatus_Success share the value 1, so a plain
    /// call result compares against 1.
    /// </summary>
    enum ErrorCode :uint
    {
        IK_RTN_OK = 0x1,
        IK_RTN_ERROR = 0x0,

        IKStatus_Success = 0x1,
        IKStatus_BoardNotFound = 0x2,
        IKStatus_AllocMemoryFail = 0x3,
        IKStatus_InvalidParameter = 0x4,
        IKStatus_OpenBoardFail = 0x5,
        IKStatus_TimeOut = 0x6,
        IKStatus_WinError = 0x7,
        IKStatus_BoardNotOpen = 0x8,
        IKStatus_ConfigFilePathInvalid = 0x9,
        IKStatus_ConfigParameterInvalid = 0xa,
        IKStatus_ZLP = 0xb,
        IKStatus_ThreadUnsetup = 0xc,
        IKStatus_ThreadExist = 0xd,
        IKStatus_CameraUnsupport = 0xe,
        IKStatus_XMLFileLoadFail = 0xf,
        IKStatus_NodeNotExist = 0x10,
        IKStatus_WriteSerialFail = 0x11,
        IKStatus_CommandNotExist = 0x12,
        IKStatus_CommandCollision = 0x13,
        IKStatus_CommandMissRequirement = 0x14,
        IKStatus_CommandNotAllow = 0x15,
        IKStatus_CommandSyntaxError = 0x16,
        IKStatus_NodeTypeDismatch = 0x17,
        IKStatus_FeatureUnSupport = 0x18,
        IKStatus_CommandResultNoExit = 0x19,
        IKStatus_CLRegPathNotFound = 0x1a,
        IKStatus_CLDLLNotFound = 0x1b,
        IKStatus_CameraNotFound = 0x1c,
        IKStatus_BufferTooSmall = 0x1d,
        IKStatus_BaudrateNotSupport = 0x1e,
        IKStatus_CameraInUse = 0x1f,
        IKStatus_FPGA_EraseFlashFail = 0x20,
        IKStatus_FPGA_CheckFail = 0x21,
        IKStatus_BoardNotBindingCOM = 0x22,
        IKStatus_ReadRegFail = 0x23,
        IKStatus_Invalid_Mutex = 0x24,
        IKStatus_Mutex_Locked = 0x25,
        IKStatus_Invalid_Handle = 0x26,
        IKStatus_Set_Info_Error = 0x27,
        IKStatus_Grab_Pending = 0x28,
        IKStatus_Insufficient_Resource = 0x29,
        IKStatus_Grab_Abort = 0x2a,
        IKStatus_Need_Reboot = 0x2b,
        IKStatus_Need_Restart = 0x2c,
        IKStatus_Not_Implement = 0x2d,
    }
}
