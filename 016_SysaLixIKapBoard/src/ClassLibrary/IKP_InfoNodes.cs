namespace SysaLix.IKapBoard.ClassLibrary
{
    /// <summary>
    /// The info nodes CaptureBoard sets and reads, under the names it uses. Each one that the SDK
    /// enums in IKP_Enums.cs hold under another name takes that member's value.
    /// </summary>
    internal enum IKAPBOARD : uint
    {
        /// <summary>1 while the board grabs.</summary>
        IKP_ISGRABBING = INFO_ID.IKP_GRAB_STATUS,
        IKP_IMAGE_WIDTH = INFO_ID.IKP_IMAGE_WIDTH,
        IKP_IMAGE_HEIGHT = INFO_ID.IKP_IMAGE_HEIGHT,
        /// <summary>An ImageType value: 0 monochrome, 1 colour.</summary>
        IKP_IMAGE_DEPTH_PIXEL = INFO_ID.IKP_IMAGE_TYPE,
        /// <summary>Bits per sample, a DataFormat value (8 to 16).</summary>
        IKP_IMAGE_DEPTH_BITS = INFO_ID.IKP_DATA_FORMAT,
        IKP_FRAME_COUNT = INFO_ID.IKP_FRAME_COUNT,
        /// <summary>A TriggerFrameActiveMode value.</summary>
        IKP_TRIGGER_FRAME_ACTIVE = INFO_ID.IKP_TRIGGER_FRAME_ACTIVE_MODE,
        /// <summary>A BoardTriggerMode value.</summary>
        IKP_ACQISITION_TRIGGER_MODE = INFO_ID.IKP_BOARD_TRIGGER_MODE,
        IKP_PCI_KERNAL_BLOCKSIZE = INFO_ID.IKP_PCIE_KERNAL_BLOCK_SIZE,

        /// <summary>
        /// No SDK enum in this code holds these four, so their codes are this code's own, in a
        /// block that no INFO_ID member uses; a board keeps them like any other node.
        /// </summary>
        IKP_TRANSFER_NUMPLANES = 0x40000001,
        IKP_TRANSFER_PLANE_CHANNEL0,
        IKP_FRAME_BUFFER_ADDRESS,
        IKP_LAST_FRAME_MODE,
    }

    /// <summary>
    /// The line-trigger (integration trigger) nodes under the names CaptureBoard uses.
    /// </summary>
    internal enum TriggerBoardEnum : uint
    {
        /// <summary>Line frequency in Hz.</summary>
        IND_TRIGGER_LINE_FREQ = INFO_ID.IKP_INTEGRATION_TRIGGER_FREQUENCY,
        /// <summary>An IntegrationTriggerSource value.</summary>
        IND_TRIGGER_SOURCE = INFO_ID.IKP_INTEGRATION_TRIGGER_SOURCE,
    }
}
