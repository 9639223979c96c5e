using System;

namespace SysaLix.IKapC.ClassLibrary
{
    /// <summary>
    /// These values are single bits, unlike ItkViewBayerMode, which numbers the same four patterns
    /// 1 to 4. For example, GBRG is 4 here but 3 in the view enum, so do not cast one enum to the
    /// other.
    /// </summary>
    public enum ItkBufferBayer:uint
    {		
        ITKBUFFER_VAL_BAYER_BGGR		=	0x00000001,
	    ITKBUFFER_VAL_BAYER_RGGB		=	0x00000002,
	    ITKBUFFER_VAL_BAYER_GBRG		=	0x00000004,
	    ITKBUFFER_VAL_BAYER_GRBG		=	0x00000008,
    }
    /// <summary>
    /// Values are passed to the native library unchanged. Each member must keep its exact number.
    /// Only the lowest byte differs in sequence (0x01 to 0x23) across the list.
    /// </summary>
    public enum ItkBufferFormat:uint
    {		
        ITKBUFFER_VAL_FORMAT_MONO8		        =   0x00080801,
	    ITKBUFFER_VAL_FORMAT_MONO10		        =   0x000a1002,
        ITKBUFFER_VAL_FORMAT_MONO10PACKED       =   0x000a0c03,
        ITKBUFFER_VAL_FORMAT_MONO12		        =   0x000c1004,
        ITKBUFFER_VAL_FORMAT_MONO12PACKED       =   0x000c0c05,
        ITKBUFFER_VAL_FORMAT_MONO14		        =   0x000e1006,
        ITKBUFFER_VAL_FORMAT_MONO16		        =   0x00101007,
        ITKBUFFER_VAL_FORMAT_RGB888		        =   0x01081808,
        ITKBUFFER_VAL_FORMAT_RGB101010	        =   0x010a3009,
        ITKBUFFER_VAL_FORMAT_RGB121212	        =   0x010c300a,
        ITKBUFFER_VAL_FORMAT_RGB141414	        =   0x010e300b,
        ITKBUFFER_VAL_FORMAT_RGB161616	        =   0x0110300c,
        ITKBUFFER_VAL_FORMAT_BGR888		        =   0x0108180d,
	    ITKBUFFER_VAL_FORMAT_BGR101010	        =   0x010a300e,
	    ITKBUFFER_VAL_FORMAT_BGR121212	        =   0x010c300f,
	    ITKBUFFER_VAL_FORMAT_BGR141414	        =   0x010e3010,
        ITKBUFFER_VAL_FORMAT_BGR161616	        =   0x01103011,
        ITKBUFFER_VAL_FORMAT_BAYER_GR8	        =   0x01080812,
        ITKBUFFER_VAL_FORMAT_BAYER_RG8	        =   0x01080813,
        ITKBUFFER_VAL_FORMAT_BAYER_GB8	        =   0x01080814,
        ITKBUFFER_VAL_FORMAT_BAYER_BG8	        =   0x01080815,
        ITKBUFFER_VAL_FORMAT_BAYER_GR10	        =   0x010a1016,
        ITKBUFFER_VAL_FORMAT_BAYER_RG10	        =   0x010a1017,
        ITKBUFFER_VAL_FORMAT_BAYER_GB10	        =   0x010a1018,
	    ITKBUFFER_VAL_FORMAT_BAYER_BG10	        =   0x010a1019,
	    ITKBUFFER_VAL_FORMAT_BAYER_GR10PACKED	=   0x010a0c1a,
        ITKBUFFER_VAL_FORMAT_BAYER_RG10PACKED	=   0x010a0c1b,
        ITKBUFFER_VAL_FORMAT_BAYER_GB10PACKED	=   0x010a0c1c,
        ITKBUFFER_VAL_FORMAT_BAYER_BG10PACKED	=   0x010a0c1d,
        ITKBUFFER_VAL_FORMAT_BAYER_GR12	        =   0x010c101e,
        ITKBUFFER_VAL_FORMAT_BAYER_RG12	        =   0x010c101f,
        ITKBUFFER_VAL_FORMAT_BAYER_GB12	        =   0x010c1020,
        ITKBUFFER_VAL_FORMAT_BAYER_BG12	        =   0x010c1021,
	    ITKBUFFER_VAL_FORMAT_YUV422_8_YUYV	    =   0x01081022,
	    ITKBUFFER_VAL_FORMAT_YUV422_8_UYUV	    =   0x01081023,
    }
    /// <summary>
    /// Parameter identifiers are passed to the native library as is. Within each Prm enum the upper
    /// 16 bits count up from 0, and the low 16 bits repeat a small set of values (4, 8, 0x80). Keep
    /// both halves when adding or editing members.
    /// </summary>
    public enum ItkBufferPrm:uint
    {		
        ITKBUFFER_PRM_FORMAT                    =   0x00000004,
        ITKBUFFER_PRM_DATA_BIT                  =   0x00010004,
        ITKBUFFER_PRM_PIXEL_DEPTH               =   0x00020004,
        ITKBUFFER_PRM_WIDTH                     =   0x00030008,
        ITKBUFFER_PRM_HEIGHT                    =   0x00040008,
        ITKBUFFER_PRM_ADDRESS                   =   0x00050008,
        ITKBUFFER_PRM_HOST_COUNTER_STAMP        =   0x00060008,
        ITKBUFFER_PRM_STATE                     =   0x00070004,
        ITKBUFFER_PRM_SIGNED                    =   0x00080004,
        ITKBUFFER_PRM_SIZE                      =   0x00090008,
        ITKBUFFER_PRM_BLOCK_ID                  =   0x000A0008,
        ITKBUFFER_PRM_READY_LINES               =   0x000B0008,
        ITKBUFFER_PRM_ERROR_REASON              =   0x000C0004,
    }
    /// <summary>
    /// Values passed when saving a buffer to a file. BMP is 0.
    /// </summary>
    public enum ItkBufferSaveType:uint
    {		
        ITKBUFFER_VAL_BMP	                    =   0x00000000,
        ITKBUFFER_VAL_TIFF	                    =   0x00000001,
        ITKBUFFER_VAL_RAW	                    =   0x00000002,
    }
    /// <summary>
    /// States are single bits, so they can be combined and tested with a bitwise AND. There is no
    /// zero member, so a value of 0 matches none of them.
    /// </summary>
    public enum ItkBufferState:uint
    {		
        ITKBUFFER_VAL_STATE_EMPTY               =   0x00000001,
	    ITKBUFFER_VAL_STATE_FULL                =   0x00000002,
	    ITKBUFFER_VAL_STATE_OVERFLOW            =   0x00000004,
        ITKBUFFER_VAL_STATE_UNCOMPLETED         =   0x00000008,
    }
    /// <summary>
    /// This enum has no uint base, so it is int-backed, unlike most enums in this file. MONITOR is
    /// 0, so testing it with a bitwise AND never succeeds. Compare for equality instead.
    /// </summary>
    public enum ItkDeviceAccessMode
    {		
        ITKDEV_VAL_ACCESS_MODE_MONITOR          =   0x00000000,
        ITKDEV_VAL_ACCESS_MODE_CONTROL          =   0x00000001,
        ITKDEV_VAL_ACCESS_MODE_STREAM           =   0x00000002,
        ITKDEV_VAL_ACCESS_MODE_EXCLUSIVE        =   0x00000004,
    }
    public enum ItkDevicePrm:uint
    {		
        ITKDEV_PRM_HEARTBEAT_TIMEOUT            =   0x00000004,
        ITKDEV_PRM_INTERFACE_TYPE               =   0x00010004,
    }
    public enum ItkEventInfoPrm:uint
    {		
        ITKEVENTINFO_PRM_TYPE                   =   0x00000004,
        /// <summary>
        /// Unlike the other event info identifiers, this one ends in 0x80. The view window title
        /// identifier ends the same way.
        /// </summary>
        ITKEVENTINFO_PRM_FEATURE_NAME           =   0x00010080,
        ITKEVENTINFO_PRM_HOST_TIME_STAMP        =   0x00020008,
    }
    /// <summary>
    /// Device event types use bits in the upper 16 bits, as the stream event types do.
    /// </summary>
    public enum ItkEventType:uint
    {		
        ITKDEV_VAL_EVENT_TYPE_DEV_REMOVE                =   0x00010000,
        ITKDEV_VAL_EVENT_YTPE_FEATURE_VALUE_CHANGED     =   0x00020000,
    }
    /// <summary>
    /// Sequential codes, not flags. RW is 1 and WO is 3, so a bitwise AND with RO does not tell
    /// whether a feature is readable.
    /// </summary>
    public enum ItkFeatureAccessMode:uint
    {		
        ITKFEATURE_VAL_ACCESS_MODE_UNDEFINED    =   0x00000000,	    //undefined access mode
	    ITKFEATURE_VAL_ACCESS_MODE_RW           =   0x00000001,	    //read and write
	    ITKFEATURE_VAL_ACCESS_MODE_RO           =   0x00000002,	    //read only
	    ITKFEATURE_VAL_ACCESS_MODE_WO           =   0x00000003,	    //write only
	    ITKFEATURE_VAL_ACCESS_MODE_NI           =   0x00000004,	    //not implemented
        ITKFEATURE_VAL_ACCESS_MODE_NA           =   0x00000005,	    //not available
    }
    public enum ItkFeatureNamespace:uint
    {		
        ITKFEATURE_VAL_NAME_SPACE_UNDEFINED     =   0x00000000,	    //undefined namespace
	    ITKFEATURE_VAL_NAME_SPACE_CUSTOM        =   0x00000001,	    //custom namespace
        ITKFEATURE_VAL_NAME_SPACE_STANDARD      =   0x00000002,	    //standard namespace
    }
    public enum ItkFeatureRepresentation:uint
    {		
        ITKFEATURE_VAL_REPRESENTATION_UNDEFINED     =   0x00000000,         //undefined representation
	    ITKFEATURE_VAL_REPRESENTATION_LINEAR        =   0x00000001,	        //shown on a linear scale
	    ITKFEATURE_VAL_REPRESENTATION_LOGARITHMIC   =   0x00000002,	        //shown on a logarithmic scale
	    ITKFEATURE_VAL_REPRESENTATION_BOOLEAN       =   0x00000003,	        //shown on a boolean value
	    ITKFEATURE_VAL_REPRESENTATION_PURENUMBER    =   0x00000004,	        //shown as pure number
	    ITKFEATURE_VAL_REPRESENTATION_HEXNUMBER     =   0x00000005,	        //shown on a hex number
	    ITKFEATURE_VAL_REPRESENTATION_IPV4ADDRESS   =   0x00000006,	        //shown on a IP address
	    ITKFEATURE_VAL_REPRESENTATION_MACADDRESS    =   0x00000007,	        //shown on a MAC address
    }
    /// <summary>
    /// Int-backed, unlike the other feature enums. Casting a uint read from the library needs an
    /// explicit conversion.
    /// </summary>
    public enum ItkFeatureSign
    {		
        ITKFEATURE_VAL_SIGN_UNDEFINED   =   0x00000000,	    //undefined signed
	    ITKFEATURE_VAL_SIGN_SIGNED      =   0x00000001,	    //signed value
        ITKEFATURE_VAL_SIGN_UNSIGNED    =   0x00000002,     //unsigned value
    }
    /// <summary>
    /// Sequential type codes. UNDEFINED (0) is the value to expect when a type could not be
    /// determined.
    /// </summary>
    public enum ItkFeatureType:uint
    {		
        ITKFEATURE_VAL_TYPE_UNDEFINED   =   0x00000000,	    //undefined feature type, may be error 
	    ITKFEATURE_VAL_TYPE_INT32       =   0x00000001,	    //Int32 signed type
	    ITKFEATURE_VAL_TYPE_INT64       =   0x00000002,	    //Int64 signed type
	    ITKFEATURE_VAL_TYPE_FLOAT       =   0x00000003,	    //Float type
	    ITKFEATURE_VAL_TYPE_DOUBLE      =   0x00000004,	    //double type
	    ITKFEATURE_VAL_TYPE_BOOL        =   0x00000005,	    //bool type
	    ITKFEATURE_VAL_TYPE_ENUM        =   0x00000006,	    //enumarate type
	    ITKFEATURE_VAL_TYPE_STRING      =   0x00000007,	    //string type
	    ITKFEATURE_VAL_TYPE_COMMAND     =   0x00000008         //command type
    }
    /// <summary>
    /// Ordered levels. A larger value is shown to fewer users, and INVISIBLE (4) is above GURU.
    /// </summary>
    public enum ItkFeatureVisibility:uint
    {		
        ITKFEATURE_VAL_VISIBILITY_UNDEFINED     =   0x00000000,	 //undefinrd visibility
	    ITKFEATURE_VAL_VISIBILITY_BEGINNER      =   0x00000001,	 //visibility the Bechner
	    ITKFEATURE_VAL_VISIBILITY_EXPERT        =   0x00000002,	 //visibility the experts (higher than beginners)
	    ITKFEATURE_VAL_VISIBILITY_GURU          =   0x00000003,	 //visibility the gurus (higher than experts)
        ITKFEATURE_VAL_VISIBILITY_INVISIBLE     =   0x00000004
    }
    public enum ItkStatusErrorId:uint
    {		
        /// <summary>
        /// Zero is success. These codes sit in the low 16 bits of a packed status, so a packed
        /// value is only OK when its status field is zero, whatever the module and level bits hold.
        /// </summary>
        ITKSTATUS_OK                        =   0x00000000,
        ITKSTATUS_INVALID_HANDLE            =   0x00000001,
        ITKSTATUS_INSUFFICIENT_RESOURCES    =   0x00000002,
        ITKSTATUS_BUFFER_TOO_SMALL          =   0x00000003,
        ITKSTATUS_MISSING_RESOURCE          =   0x00000004,
        ITKSTATUS_UNINITIALIZE              =   0x00000005,
        ITKSTATUS_DEVICE_ID_OUTOF_RANGE     =   0x00000006,
        ITKSTATUS_SERAIL_PORT_NOT_AVAILABLE =   0x00000007,
        ITKSTATUS_XML_NOT_FOUND             =   0x00000008,
        ITKSTATUS_DEVICE_NOT_ACCESSABLE     =   0x00000009,
        ITKSTATUS_DEVICE_PERMISSION_DENY    =   0x0000000a,
        ITKSTATUS_REGISTRY_NOT_FOUND        =   0x0000000b,
        ITKSTATUS_XML_PARSE_ERROR           =   0x0000000c,
        ITKSTATUS_INVALID_ARG               =   0x0000000d,
        ITKSTATUS_INVALID_NAME              =   0x0000000e,
        ITKSTATUS_INCOMPATIBLE_FEATURE_TYPE =   0x0000000f,
        ITKSTATUS_TIME_OUT                  =   0x00000010,
        ITKSTATUS_COMMAND_CRASH             =   0x00000011,
        ITKSTATUS_COMMAND_PARAM_OUT_OF_RANGE=   0x00000012,
        ITKSTATUS_COMMAND_NOT_ALLOW         =   0x00000013,
        ITKSTATUS_COMMAND_NOT_PRASE         =   0x00000014,
        ITKSTATUS_COMMAND_PENDING           =   0x00000015,
        ITKSTATUS_ARG_OUT_OF_RANGE          =   0x00000016,
        ITKSTATUS_NOT_IMPLEMENT             =   0x00000017,
        ITKSTATUS_NO_MEMORY                 =   0x00000018,
        ITKSTATUS_INCOMPATIBLE_ARG_TYPE     =   0x00000019,
        ITKSTATUS_STREAM_IN_PROCESS         =   0x0000001A,
        ITKSTATUS_PRM_READ_ONLY             =   0x0000001B,
        ITKSTATUS_STREAM_IS_OPENED          =   0x0000001C,
        ITKSTATUS_SYSTEM_ERROR              =   0x0000001D,		//< Windows API return error
        ITKSTATUS_INVALID_ADDRESS           =   0x0000001E,		//< Invalid address
        ITKSTATUS_BAD_ALIGNMENT             =   0x0000001F,		//< Invalid alignment
        ITKSTATUS_DEVICE_BUSY               =   0x00000020,		//< Device busy, or active
        ITKSTATUS_DEVICE_IS_REMOVED         =   0x00000021,     //< Device is removed
        ITKSTATUS_DEVICE_NOT_FOUND          =   0x00000022,     //< Device not found set device num to 0.
        ITKSATTUS_BOARD_IS_OPENED           =   0x00000023,
	    ITKSTATUS_BOARD_NO_OPENED           =   0x00000024,	    //< board no open
        ITKSTATUS_PRM_WRITE_ONLY            =   0x00000025,     //< <write only parameter
	    ITKSTATUS_BOARD_CONNECTION_FAIL     =   0x00000026,     //< board connection fail
	    ITKSTATUS_RUNTIME_ERROR             =   0x00000027,     //< Run-time error
    }
    public enum ItkStatusFormatLocation:uint
    {		
        /// <summary>
        /// Bit offsets for packing a status word. A value is (module &lt;&lt; 20) | (level &lt;&lt;
        /// 16) | status. For example, module BUFFER (2), level ERR (1) and status NO_MEMORY (0x18)
        /// give 0x00210018.
        /// </summary>
        ITKSTATUS_MODULE_BIT_OFFSET     =   20,
	    ITKSTATUS_LEVEL_BIT_OFFSET      =   16,
        ITKSTATUS_STATUS_BIT_OFFSET     =   0
    }
    public enum ItkStatusFormatSize:uint
    {		
        /// <summary>
        /// Masks are applied after shifting right by the matching offset. Module and level each get
        /// 4 bits (0 to 15), and the status code gets the low 16 bits. For example, (0x00210018
        /// &gt;&gt; 20) &amp; 0xF gives 2.
        /// </summary>
        ITKSTATUS_MODULE_BIT_MASK       =  0xF,
	    ITKSTATUS_LEVEL_BIT_MASK        =  0xF,
        ITKSTATUS_STATUS_BIT_MASK       =  0xFFFF,
    }

    public enum ItkStatusLevel:uint
    {		
        /// <summary>
        /// Level numbers fill the 4-bit level field. FAT is 0, so a packed status with module and
        /// level set but status 0 still decodes with level FAT.
        /// </summary>
        ITKSTATUS_LEVEL_FAT		        =   0x00000000,
	    ITKSTATUS_LEVEL_ERR		        =   0x00000001,
	    ITKSTATUS_LEVEL_WRN		        =   0x00000002,	//warning, not influence executing
        ITKSTATUS_LEVEL_INF		        =   0x00000003	//information
    }

    public enum ItkStatusModule:uint
    {		
        /// <summary>
        /// Module numbers must stay within 1 to 15 to fit the 4-bit module field. 0 is not assigned
        /// here.
        /// </summary>
        ITKSTATUS_MODULE_DEVICE			=   0x00000001,	//device module
	    ITKSTATUS_MODULE_BUFFER			=   0x00000002,	//buffer module
	    ITKSTATUS_MODULE_LOG			=   0x00000003,	//logging module
	    ITKSTATUS_MODULE_MANAGER		=   0x00000004,	//manager module
	    ITKSTATUS_MODULE_STREAM			=   0x00000005,	//stream module
	    ITKSTATUS_MODULE_PARAM			=   0x00000006,	//param module
	    ITKSTATUS_MODULE_SERIAL			=   0x00000007,	//serial port module
	    ITKSTATUS_MODULE_EVENTINFO		=   0x00000008,	//eventinfo module
	    ITKSTATUS_MODULE_FEATURE		=   0x00000009,	//feature module
	    ITKSTATUS_MODULE_VIEW			=   0x0000000A ,//view module
	    ITKSTATUS_MODULE_BOARD			=   0x0000000B	//board module
    }

    /// <summary>
    /// Only 0 and 1 are defined. They are the values written through ITKSTREAM_PRM_AUTO_CLEAR.
    /// </summary>
    public enum ItkStreamAutoClear:uint
    {		
        ITKSTREAM_VAL_AUTO_CLEAR_DISABLE    =   0x00000000,	//The conventional way, does not clear the ring buffer
	    ITKSTREAM_VAL_AUTO_CLEAR_ENABLE     =   0x00000001	//After each acquisition, the ring bufferwill be cleared
    }

    public enum ItkStreamEventType:uint
    {		
        /// <summary>
        /// Each value is a separate bit, so a set of supported event types, such as the one read
        /// through ITKSTREAM_PRM_SUPPORT_EVENT_TYPE, can hold several at once.
        /// </summary>
        ITKSTREAM_VAL_EVENT_TYPE_START_OF_STREAM    =   0x00010000,	//stream event type start of stream
	    ITKSTREAM_VAL_EVENT_TYPE_END_OF_STREAM      =   0x00020000,	//stream event type end of stream
	    ITKSTREAM_VAL_EVENT_TYPE_START_OF_FRAME     =   0x00040000,	//stream event type start of frame
	    ITKSTREAM_VAL_EVENT_TYPE_END_OF_FRAME       =   0x00080000,	//stream event type end of frame
	    ITKSTREAM_VAL_EVENT_TYPE_TIME_OUT           =   0x00100000,	//stream event type time out
	    ITKSTREAM_VAL_EVENT_TYPE_FRAME_LOST         =   0x00200000,	//stream event type frame lost
	    ITKSTREAM_VAL_EVENT_TYPE_END_OF_LINE        =   0x01000000,	//stream event type end of line
	    /// <summary>
	    /// Every event type above uses only bits in this mask. The low 16 bits are left clear.
	    /// Because the types are single bits, they can be ORed together and tested with a bitwise
	    /// AND.
	    /// </summary>
	    ITKSTREAM_VAL_EVENT_TYPE_MASK               =   0xffff0000	//stream event type mask
    }

    public enum ItkStreamPrm:uint
    {		
        ITKSTREAM_PRM_STATUS                            =   0x00000004,
	    ITKSTREAM_PRM_SUPPORT_EVENT_TYPE                =   0x00010004,	 //The event type currently supported by the stream
	    ITKSTREAM_PRM_START_MODE                        =   0x00020004,	 //start mode
	    ITKSTREAM_PRM_TRANSFER_MODE                     =   0x00030004,	 //transfer mode
	    ITKSTREAM_PRM_AUTO_CLEAR                        =   0x00040004,	 //auto-clear mode
	    ITKSTREAM_PRM_TIME_OUT                          =   0x00050004,	 //stream timeout
	    ITKSTREAM_PRM_FRAME_RATE                        =   0x00060004,	 //frame rate
	    ITKSTREAM_PRN_GV_PACKET_MAX_RESEND_COUNT        =   0x00070004,	 //Gige Vision: maximum treatment of a Packet half data retransmissions in the number of switches
	    ITKSTREAM_PRM_GV_PACKET_RESEND_TIMEOUT          =   0x00080004,	 //Gige Vision: the maximum time retransmitted package
	    ITKSTREAM_PRN_GV_BLOCK_MAX_RESEND_PACKET_COUNT  =   0x00090004,	 //Gige Vision: big pack of data retransmission in the number of switches
	    ITKSTREAM_PRM_GV_BLOCK_MAX_WAIT_PACKET_COUNT    =   0x000A0004,
	    ITKSTREAM_PRM_GV_BLOCK_RESEND_WINODW_SIZE       =   0x000B0004,
	    ITKSTREAM_PRM_GV_PACKET_INTER_TIMEOUT           =   0x000C0004,
    }

    /// <summary>
    /// Values for ITKSTREAM_PRM_START_MODE. In BLOCK mode the start call does not return until the
    /// acquisition is complete.
    /// </summary>
    public enum ItkStreamStartMode:uint
    {		
        ITKSTREAM_VAL_START_MODE_NON_BLOCK  =   0x00000000,	//No blocking mode, you can get to the main line control
	    ITKSTREAM_VAL_START_MODE_BLOCK      =   0x00000001,	//The blocking mode, into the dead loop, and exit when the collection is complete
    }

    /// <summary>
    /// Values read through ITKSTREAM_PRM_STATUS. STOPPED is 0.
    /// </summary>
    public enum ItkStreamState:uint
    {		
        ITKSTREAM_VAL_STATUS_STOPPED    =   0x00000000,  //end
	    ITKSTREAM_VAL_STATUS_ACTIVE     =   0x00000001,   //capturing
	    ITKSTREAM_VAL_STATUS_PENDING    =   0x00000002,	 //waiting for to be process
	    ITKSTREAM_VAL_STATUS_ABORTED    =   0x00000003,	 //terminate
	    ITKSTREAM_VAL_STATUS_TIMEOUT    =   0x00000004,	 //timouet
    }

    /// <summary>
    /// Values for ITKSTREAM_PRM_TRANSFER_MODE. ASYNCHRONOUS is 0.
    /// </summary>
    public enum ItkStreamTransferMode:uint
    {		
        ITKSTREAM_VAL_TRANSFER_MODE_ASYNCHRONOUS            =   0x00000000,	//Asynchronous
	    ITKSTREAM_VAL_TRANSFER_MODE_SYNCHRONOUS             =   0x00000001,	//Synchronous
	    ITKSTREAM_VAL_TRANSFER_MODE_SYNCHRONOUS_WITH_PROTECT=   0x00000002,	//Synchronously, with memory protection
    }

    /// <summary>
    /// Sequential values with NIL = 0. They do not match the ItkBufferBayer bit values, so convert
    /// between the two enums by name, not by number.
    /// </summary>
    public enum ItkViewBayerMode:uint
    {        
        ITKVIEW_VAL_BAYER_MODE_NIL  =   0x00000000,
        ITKVIEW_VAL_BAYER_MODE_BGGR =   0x00000001,
        ITKVIEW_VAL_BAYER_MODE_RGGB =   0x00000002,
        ITKVIEW_VAL_BAYER_MODE_GBRG =   0x00000003,
        ITKVIEW_VAL_BAYER_MODE_GRBG =   0x00000004
    }

    /// <summary>
    /// The flip enums hold the values for ITKVIEW_PRM_FILP_X and ITKVIEW_PRM_FILP_Y. 0 disables the
    /// flip and 1 enables it.
    /// </summary>
    public enum ItkViewFlipX:uint
    {		
        ITKVIEW_VAL_FLIP_X_DISABLE  =   0x00000000,
        ITKVIEW_VAL_FLIP_X_ENABLE   =   0x00000001
    }
    
    public enum ItkViewFlipY:uint
    {		
        ITKVIEW_VAL_FLIP_Y_DISABLE  =   0x00000000,
        ITKVIEW_VAL_FLIP_Y_ENABLE   =   0x00000001
    }

    public enum ItkViewPrm:uint
    {		
        ITKVIEW_PRM_FILP_X                  =   0x00000004,	//flip x
	    ITKVIEW_PRM_FILP_Y                  =   0x00010004,	//flip y
	    ITKVIEW_PRM_LSB                     =   0x00020004,	//The LSB position
	    ITKVIEW_PRM_MSB                     =   0x00030004,	//The MSB position
	    ITKVIEW_PRM_BUFFER_ROI_HEIGHT       =   0x00040004,	//The height of the buffer ROI
	    ITKVIEW_PRM_BUFFER_ROI_WIDTH        =   0x00050004,	//The width of the buffer ROI
	    ITKVIEW_PRM_BUFFER_ROI_LEFT         =   0x00060004,	//The left of the buffer ROI
	    ITKVIEW_PRM_BUFFER_ROI_TOP          =   0x00070004,	//The top of the buffer ROI
	    ITKVIEW_PRM_ZOOM_METHOD             =   0x00080004,	//zoom method
	    ITKVIEW_PRM_ZOOM_MAX_RATIO          =   0x00090008,	//The maximum amplification
	    ITKVIEW_PRM_ZOOM_MIN_RATIO          =   0x000a0008,	//The minimum amplification
	    /// <summary>
	    /// Identifiers ending in 8, such as this handle, differ from the ones ending in 4 used for
	    /// the ROI and flip settings. Keep the full value when passing it.
	    /// </summary>
	    ITKVIEW_PRM_HWND                    =   0x000b0008,	//window handle
	    ITKVIEW_PRM_HWND_TITLE              =   0x000c0080,	//window title
	    ITKVIEW_PRM_BAYER_MODE              =   0x000d0004,	//Bayer Mode
	    ITKVIEW_PRM_BUFFER_CURRENT_INDEX    =   0x000e0004,	//Current Buffer Index
		
    }

    /// <summary>
    /// Values for ITKVIEW_PRM_ZOOM_METHOD. NN is 0.
    /// </summary>
    public enum ItkViewZoom:uint
    {		
        ITKVIEW_VAL_ZOOM_NN     =   0x00000000,
        ITKVIEW_VAL_ZOOM_LINEAR =   0x00000001,
        ITKVIEW_VAL_ZOOM_CUBIC  =   0x00000002,
        ITKVIEW_VAL_ZOOM_AREA   =   0x00000003
    }
}
