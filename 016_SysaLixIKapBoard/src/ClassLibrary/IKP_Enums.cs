/*
 * Named integer codes for a frame-grabber board. INFO_ID holds uint parameter identifiers, and
 * most of the other enums name the values or bounds for settings that INFO_ID also names. No
 * member carries behavior, so the numbers themselves carry the meaning. Every explicit value, and
 * the position of every member without one, which sets its implicit value, must stay as it is.
 * Most enums are internal; IntegrationTriggerSource and TriggerFrameActiveMode are public and add
 * alias names that share values with existing members.
 */
namespace SysaLix.IKapBoard.ClassLibrary;

internal enum GeneralInputTriggerMode
{
    /// 上升沿/下降沿触发
    IKP_GENERAL_INPUT_TRIGGER_MODE_VAL_EDGE,

    /// 电平触发
    IKP_GENERAL_INPUT_TRIGGER_MODE_VAL_LEVEL,
}

internal enum GeneralOutputPolarity
{
    /// 输出信号与输入信号极性相同
    IKP_GENERAL_OUTPUT_POLARITY_VAL_SAME_TO_SOURCE,

    /// 输出信号与输入信号极性相反
    IKP_GENERAL_OUTPUT_POLARITY_VAL_OPPOSITE_TO_SOURCE,
}

/// <summary>
/// Eight sources numbered 0 through 7 in declaration order with no explicit values, so inserting a
/// member anywhere but the end would renumber every member after it.
/// </summary>
internal enum GeneralOutputSource
{
    IKP_GENERAL_OUTPUT_SOURCE_VAL_INTERNAL,

    IKP_GENERAL_OUTPUT_SOURCE_VAL_GENERAL_INPUT1,

    IKP_GENERAL_OUTPUT_SOURCE_VAL_GENERAL_INPUT2,

    IKP_GENERAL_OUTPUT_SOURCE_VAL_SHAFT_ENCODER1,

    IKP_GENERAL_OUTPUT_SOURCE_VAL_INTEGRATION_SIGNAL1,

    IKP_GENERAL_OUTPUT_SOURCE_VAL_INTEGRATION_SIGNAL2,

    IKP_GENERAL_OUTPUT_SOURCE_VAL_STROBLE_SIGNAL1,

    IKP_GENERAL_OUTPUT_SOURCE_VAL_SOFTWARE,
}

internal enum GeneralOutputThreshold
{
    IKP_GENERAL_OUTPUT_THRESHOLD_3V3,

    IKP_GENERAL_OUTPUT_THRESHOLD_24V,
}

internal enum GrabMode
{
    /// 板卡每帧传输为IKP_FRAME_SIZE字节
    IKP_GRAB_BLOCK,

    /// 板卡每次传输最大为IKP_FRAME_SIZE字节
    IKP_GRAB_NON_BLOCK,
}

/// <summary>
/// FORWARD_ONLY is 0, ANY_DIRECTION 1 and BACKWARD_ONLY 2, while ShaftEncoderValidDirection below
/// uses 0 for both directions and 1 for forward, so a value cannot be cast from one of these enums
/// to the other.
/// </summary>
internal enum IKP_CXP_SHAFT_ENCODER_REVERSE_MODE
{
    IKP_CXP_SHAFT_ENCODER_REVERSE_MODE_FORWARD_ONLY,

    IKP_CXP_SHAFT_ENCODER_REVERSE_MODE_ANY_DIRECTION,

    IKP_CXP_SHAFT_ENCODER_REVERSE_MODE_BACKWARD_ONLY,
}

/// <summary>
/// Identifiers fall into blocks by their top hex digit: 0x1000xxxx, 0x2000xxxx and 0x3000xxxx.
/// Inside a block, each member without an initializer is one more than the member before it, so
/// IKP_IMAGE_HEIGHT is 0x10000002 and IKP_FPGA_EXTERNAL_TRIGGER_TIMEOUT works out to 0x10000049.
/// </summary>
internal enum INFO_ID : uint
{
    IKP_IMAGE_WIDTH = 0x10000001,

    IKP_IMAGE_HEIGHT,

    IKP_DATA_FORMAT,

    IKP_BOARD_BIT,

    IKP_TIME_OUT,

    IKP_SCAN_TYPE,

    IKP_FPGA_VERSION,

    IKP_INTERNEL_BUFFER_SIZE,

    IKP_FRAME_SIZE,

    IKP_IMAGE_TYPE,

    IKP_FRAME_COUNT,

    IKP_FRAME_TRANSFER_MODE, 

    IKP_FRAME_AUTO_CLEAR,

    IKP_GRAB_MODE,

    IKP_FRAME_TIME_STAMP_LOW,

    IKP_FRAME_TIME_STAMP_HIGH,

    IKP_BLOCK_TIME_STAMP_LOW,

    IKP_BLOCK_TIME_STAMP_HIGH,

    IKP_TAP_NUMBER,

    IKP_TAP_ARRANGEMENT,

    IKP_BAYER_PATTERN,

    IKP_PIXEL_CLOCK,

    IKP_DATA_VALID_ENABLE,

    IKP_CC1_SOURCE,

    IKP_CC2_SOURCE,

    IKP_CC3_SOURCE,

    IKP_CC4_SOURCE,

    IKP_BOARD_TRIGGER_MODE,

    IKP_BOARD_TRIGGER_SOURCE,

    IKP_GENERAL_INPUT1_SAMPLE_MODE,

    IKP_GENERAL_INPUT1_PROTECT_MODE,

    IKP_GENERAL_INPUT1_MINIMUM_INTERVAL,

    IKP_GENERAL_INPUT2_SAMPLE_MODE,

    IKP_GENERAL_INPUT2_PROTECT_MODE,

    IKP_GENERAL_INPUT2_MINIMUM_INTERVAL,

    IKP_SHAFT_ENCODER1_PULSE_DROP,

    IKP_SHAFT_ENCODER1_PROTECT_MODE,

    IKP_SHAFT_ENCODER1_MINIMUM_INTERVAL,

    IKP_INTEGRATION_TRIGGER_SOURCE,

    IKP_INTEGRATION_TRIGGER_FREQUENCY,

    IKP_STROBE_TRIGGER_SOURCE,

    IKP_BOARD_SYNC_OUTPUT1_SOURCE,

    IKP_BOARD_SYNC_OUTPUT2_SOURCE,

    IKP_GENERAL_OUTPUT1_SOURCE,

    IKP_GENERAL_OUTPUT2_SOURCE,

    IKP_INTEGRATION_METHOD,

    IKP_INTEGRATION_PARAM1,

    IKP_INTEGRATION_PARAM2,

    IKP_INTEGRATION_PARAM3,

    IKP_INTEGRATION_PARAM4,

    IKP_INTEGRATION_POLARITY1,

    IKP_INTEGRATION_POLARITY2,

    IKP_STROBE_METHOD,

    IKP_STROBE_PARAM1,

    IKP_STROBE_PARAM2,

    IKP_STROBE_PARAM3,

    IKP_STROBE_PARAM4,

    IKP_STROBE_POLARITY,

    IKP_GENERAL_OUTPUT1_POLARITY,

    IKP_GENERAL_OUTPUT1_DELAY,

    IKP_GENERAL_OUTPUT2_POLARITY,

    IKP_GENERAL_OUTPUT2_DELAY,

    IKP_GENERAL_INPUT1_TRIGGER_MODE,

    IKP_GENERAL_INPUT2_TRIGGER_MODE,

    IKP_BOARD_SYNC1_TRIGGER_MODE,

    IKP_BOARD_SYNC2_TRIGGER_MODE,

    IKP_SHAFT_ENCODER1_CHANNEL,

    IKP_SHAFT_ENCODER1_MULTIPlY_FACTOR,

    IKP_PCB_VERSION,

    IKP_LVAL_FILTER,

    IKP_FRAME_TRANSFER_PERIOD,

    IKP_LINE_TRANSFER_PERIOD,

    IKP_FPGA_EXTERNAL_TRIGGER_TIMEOUT,

    /// <summary>
    /// Restarts the count at 0x10000050, leaving 0x1000004A through 0x1000004F unassigned; members
    /// added above this line would take those codes in turn, and a seventh would equal this one.
    /// </summary>
    IKP_IMAGE_OFFSET_X = 0x10000050,

    IKP_GENERAL_INPUT1_POLARITY,

    IKP_GENERAL_INPUT1_MIN_WIDTH,

    IKP_GENERAL_INPUT2_POLARITY,

    IKP_GENERAL_INPUT2_MIN_WIDTH,

    IKP_CAMERA_PIXEL_CLOCK,

    IKP_PCIE_KERNAL_BLOCK_SIZE,

    IKP_SOFTWARE_TRIGGER_WIDTH,

    IKP_SOFTWARE_TRIGGER_PERIOD,

    IKP_SOFTWARE_TRIGGER_COUNT,

    /// <summary>
    /// Jumps to 0x10000060, because counting above ends with IKP_SOFTWARE_TRIGGER_COUNT at
    /// 0x10000059.
    /// </summary>
    IKP_SOFTWARE_TRIGGER_START = 0x10000060,

    IKP_SOFTWARE_TRIGGER_DELAY,

    IKP_SFOTWARE_TRIGGER_POLARITY,

    IKP_GRAB_STATUS,

    IKP_CHECK_FRAME_VALID_SIGNAL,

    IKP_PIXEL_CLOCK_POLLING_TIME,

    IKP_SOFTWARE_TRIGGER_SYNC_MODE,

    IKP_HARDWARE_TRIGGER_GENERAL_INPUT1_DELAY,

    IKP_HARDWARE_TRIGGER_GENERAL_INPUT2_DELAY,

    IKP_IMAGE_ROI_X,

    /// <summary>
    /// Jumps to 0x10000070, because counting above ends with IKP_IMAGE_ROI_X at 0x10000069.
    /// </summary>
    IKP_SHAFT_ENCODER1_MIN_WIDTH = 0x10000070,

    IKP_SHAFT_ENCODER1_VALID_DIRECTION,

    IKP_SHAFT_ENCODER1_REVERSE_COMPENSATION,

    /// <summary>
    /// This initializer and the ones on IKP_FRAME_SIZE_64_HIGH and
    /// IKP_SHAFT_ENCODER1_QUAD_FREQUENCY_SOURCE_TYPE repeat what counting already gives (0x73,
    /// 0x74, 0x76), so those three codes stay fixed even if a member is inserted above them.
    /// </summary>
    IKP_FRAME_SIZE_64_LOW = 0x10000073,

    IKP_FRAME_SIZE_64_HIGH = 0x10000074,

    IKP_BOARD_TRIGGER_OUTTER_MODE_FRAME_COUNT,

    IKP_SHAFT_ENCODER1_QUAD_FREQUENCY_SOURCE_TYPE = 0x10000076,

    /// <summary>
    /// The second block starts at 0x20000001 and counts up by one from here to
    /// IKP_CL_LONG_DISTANCE_TRANSMISSION.
    /// </summary>
    IKP_FPGA_SERIAL_NUMBER = 0x20000001,

    IKP_PCIE_LINK_STATE,

    IKP_PCIE_SPEED_MISS_REQUIREMENT,

    IKP_PCI_CONFIGURATION,

    IKP_HARDWARE_TRIGGER_GENERAL_INPUT_DELAY_MODE,

    IKP_HARDWARE_TRIGGER_GENERAL_INPUT1_DELAY_IN_LINES,

    IKP_HARDWARE_TRIGGER_GENERAL_INPUT2_DELAY_IN_LINES,

    IKP_EVENT_INPUT_INTERNAL_COUNT,

    IKP_EVENT_INPUT_GENERAL_1_COUNT,

    IKP_EVENT_INPUT_GENERAL_2_COUNT,

    IKP_EVENT_INPUT_SHAFT_ENCODER_A_COUNT,

    IKP_EVENT_INPUT_SHAFT_ENCODER_B_COUNT,

    IKP_EVENT_INPUT_BOARD_SYNC_IN_1_COUNT,

    IKP_EVENT_INPUT_INTEGRATION_SIG_1_COUNT,

    IKP_EVENT_INPUT_INTEGRATION_SIG_2_COUNT,

    IKP_RCV_MORE_DATA_IN_TRIGGER_MODE,

    IKP_DISABLE_IO_EVENT,

    IKP_PUBLIC_VERSION_SUPPORT,

    IKP_SHAFT_ENCODER1_REVERSE_COMPENSATION_LIMIT,

    IKP_SHAFT_ENCODER1_CLOCK_DUTY_COMPENSATION_TYPE,

    IKP_SHAFT_ENCODER1_CLOCK_DUTY_COMPENSATION_WIDTH,

    IKP_CL_VALID_COLUMN,

    IKP_CL_SIGNAL_ENHANCE_MODE,

    IKP_CL_LONG_DISTANCE_TRANSMISSION,

    /// <summary>
    /// 805306369 is 0x30000001 in decimal, so the third block opens in the same pattern as the
    /// first two.
    /// </summary>
    IKP_CXP_TEST_IMAGE = 805306369,

    IKP_CXP_TRIGGER_OUTPUT_SELECTOR,

    IKP_LAST_FRAME_INDEX,

    IKP_CXP_VOLTAGE_SUPPLY_STATUS,

    IKP_CXP_POWER_SWITCH,

    IKP_CXP_POWER_STATUS,

    IKP_CXP_SENSE_CURRENT,

    IKP_CXP_BUS_VOLTAGE,

    IKP_CXP_RESET_OCP,

    IKP_CXP_SENSE_VOLTAGE_HIGH,

    IKP_CXP_SENSE_VOLTAGE_LOW,

    IKP_CXP_SUPPLY_VOLTAGE_LOW,

    IKP_CXP_SUPPLY_CURRENT_LOW,

    IKP_CXP_FPGA_FRAME_TIMEOUT,

    IKP_CXP_FPGA_FRAME_TIMEOUT_MULTIPLE,

    IKP_CXP_CRC_ERROR_COUNT,

    IKP_CXP_PoCXP_CHANNEL,

    IKP_CXP_PoCXP_LOCKED_VOLTAGE,

    IKP_CXP_SHAFT_ENCODER_DEBOUNCE,

    IKP_CXP_SHAFT_ENCODER_TICK_MODE,

    IKP_CXP_SHAFT_ENCODER_TICK_MAX,

    IKP_CXP_SHAFT_ENCODER_TICK_RESET,

    IKP_CXP_SHAFT_ENCODER_TICK_COUNT,

    IKP_CXP_SHAFT_ENCODER_REVERSE_MODE,

    IKP_CXP_SHAFT_ENCODER_REVERSE_MAX,

    /// <summary>
    /// 805306400 is 0x30000020. IKP_CXP_SHAFT_ENCODER_REVERSE_MAX counts to 0x30000019, so
    /// 0x3000001A through 0x3000001F are skipped.
    /// </summary>
    IKP_CXP_SHAFT_ENCODER_REVERSE_RESET = 805306400,

    IKP_CXP_SHAFT_ENCODER_REVERSE_COUNT,

    IKP_GENERAL_OUTPUT1_THRESHOLD,

    IKP_GENERAL_OUTPUT2_THRESHOLD,

    IKP_CXP_FIRMWARE_TYPE,

    IKP_CXP_TEMPERATURE,

    IKP_CXP_GENERAL_INPUT_THRESHOLD,

    IKP_CXP_GENERAL_OUTPUT1_SOURCE_CHANNEL,

    IKP_CXP_GENERAL_OUTPUT2_SOURCE_CHANNEL,

    IKP_CXP_GENERAL_INPUT1_TYPE,

    IKP_CXP_GENERAL_INPUT2_TYPE,

    IKP_CXP_TRANSFER_CHANNEL_SELECTOR,

    IKP_CXP_CHANNEL_LOST_COUNT,

    IKP_CXP_CHANNEL_ERROR_COUNT,

    /// <summary>
    /// Counting on from 0x30000020, this member is 0x3000002E.
    /// </summary>
    IKP_TRIGGER_FRAME_ACTIVE_MODE,

    /// Enable or Disable JPEG compression of acquired images
    /// JPEG压缩是否开启的参数
    IKP_JPEG_COMPRESS_ENABLE,

    /// Quality of Image Compression in Percentage or SuperbQuality = 95, GoodQuality = 85,NormalQuality = 75,AverageQuality=60, BadQuality = 50
    IKP_JPEG_COMPRESS_QUALITY,

    IKP_CXP_FRAME_BURST_COUNT,

    /// <summary>
    /// The last member, 0x30000032, is the highest code in the enum.
    /// </summary>
    IKP_CXP_FRAME_BURST_PERIOD,
}

/// <summary>
/// Values are grouped by format in steps of 256: 0 to 5 for the default and JPEG choices, 256 and
/// 257 for TIFF, and 512 to 515 for PNG. Shifting a value right by 8 gives the group and the low
/// byte gives the choice inside it; IKP_PNG_Z_DEFAULT_COMPRESSION, 514, gives group 2 and choice 2.
/// </summary>
internal enum ImageCompressionFalg
{
    /// 默认
    IKP_DEFAULT_COMPRESSION = 0,

    /// 最高质量
    IKP_JPEG_QUALITYSUPERB = 1,

    /// 好的质量
    IKP_JPEG_QUALITYGOOD = 2,

    /// 正常质量
    IKP_JPEG_QUALITYNORMAL = 3,

    /// 平均质量
    IKP_JPEG_QUALITYAVERAGE = 4,

    /// 差的质量
    IKP_JPEG_QUALITYBAD = 5,

    /// 不压缩
    IKP_TIFF_NONE = 256,

    /// 无损压缩
    IKP_TIFF_LZW = 257,

    /// Z_NO_COMPRESSION will only use deflate's store method.
    IKP_PNG_Z_NO_COMPRESSION = 512,

    /// Z_BEST_SPEED gives best speed, but poor compression ratio.
    IKP_PNG_Z_BEST_SPEED = 513,

    /// 默认压缩比
    IKP_PNG_Z_DEFAULT_COMPRESSION = 514,

    /// Z_BEST_COMPRESSION gives best compression, but is slow.
    IKP_PNG_Z_BEST_COMPRESSION = 515,
}

/// <summary>
/// IKP_IMAGE_TYPE_VAL_COLORFUL takes 1 by counting and IKP_IMAGE_TYPE_VAL_RGB is set to 1
/// explicitly, so the two are equal and the members after RGB count on from it: RGBC 2, BGR 3, BGRC
/// 4. Because they share a value, one switch cannot list both as separate cases, and converting 1
/// to a name may return either one.
/// </summary>
internal enum ImageType
{
    IKP_IMAGE_TYPE_VAL_MONOCHROME = 0,

    IKP_IMAGE_TYPE_VAL_COLORFUL,

    IKP_IMAGE_TYPE_VAL_RGB = 1,

    IKP_IMAGE_TYPE_VAL_RGBC,

    IKP_IMAGE_TYPE_VAL_BGR,

    IKP_IMAGE_TYPE_VAL_BGRC,
}

internal enum IntegrationMethod
{
    IKP_INTEGRATION_METHOD_VAL_1,

    IKP_INTEGRATION_METHOD_VAL_2,

    IKP_INTEGRATION_METHOD_VAL_3,

    IKP_INTEGRATION_METHOD_VAL_4,

    IKP_INTEGRATION_METHOD_VAL_5,
}

/// <summary>
/// HIGH is 0 and LOW is 1, the same order as StrobePolarity and SoftwareTriggerPolarity below.
/// </summary>
internal enum IntegrationPolarity
{
    IKP_INTEGRATION_POLARITY_VAL_HIGH,

    IKP_INTEGRATION_POLARITY_VAL_LOW,
}

/// <summary>
/// Uses 0, 1, 2, 5, 7, 8 and 9; 3, 4 and 6 have no name, and after BOARD_SYNC1 = 7 the next two
/// count on to 8 and 9.
/// </summary>
public enum IntegrationTriggerSource
{
    /// 不使用
    IKP_INTEGRATION_TRIGGER_SOURCE_VAL_INTERNAL,

    /// 使用General Input 1输入
    IKP_INTEGRATION_TRIGGER_SOURCE_VAL_GENERAL_INPUT1,

    /// 使用General Input 2输入
    IKP_INTEGRATION_TRIGGER_SOURCE_VAL_GENERAL_INPUT2,

    /// 使用A相输入
    IKP_INTEGRATION_TRIGGER_SOURCE_VAL_SHAFT_ENCODER1 = 5,

    /// 使用Board Sync IN1输入
    IKP_INTEGRATION_TRIGGER_SOURCE_VAL_BOARD_SYNC1 = 7,

    /// 使用Board Sync IN2输入
    IKP_INTEGRATION_TRIGGER_SOURCE_VAL_BOARD_SYNC2,

    /// Integration使用软件触发模式
    IKP_INTEGRATION_TRIGGER_SOURCE_VAL_SOFTWARE,

    /// <summary>
    /// The image-grab server's line-trigger sources: internal, or the shaft encoder that
    /// CameraConfiguration takes by default.
    /// </summary>
    Internal = IKP_INTEGRATION_TRIGGER_SOURCE_VAL_INTERNAL,

    /// <summary>
    /// External is 5, the shaft-encoder value, and Internal is 0; as aliases they compare equal to
    /// those members, and converting 5 to a name may give either External or
    /// IKP_INTEGRATION_TRIGGER_SOURCE_VAL_SHAFT_ENCODER1.
    /// </summary>
    External = IKP_INTEGRATION_TRIGGER_SOURCE_VAL_SHAFT_ENCODER1,
}

internal enum LVALFilter
{
    IKP_LVAL_FILTER_DISABLE,

    IKP_LVAL_FILTER_ENABLE,
}

/// <summary>
/// Each member is a single bit from 0x1 to 0x80, so several can be OR-combined into one byte mask;
/// GENERAL_1 with SHAFT_ENCODER_A gives 0x2 | 0x8 = 0xA. They are listed in the same order as the
/// IKP_EVENT_INPUT_*_COUNT identifiers in INFO_ID.
/// </summary>
internal enum MonitorInputType
{
    IKP_EVENT_INPUT_INTERNAL = 0x1,

    IKP_EVENT_INPUT_GENERAL_1 = 0x2,

    IKP_EVENT_INPUT_GENERAL_2 = 0x4,

    IKP_EVENT_INPUT_SHAFT_ENCODER_A = 0x8,

    IKP_EVENT_INPUT_SHFAT_ENCODER_B = 0x10,

    IKP_EVENT_INPUT_BOARD_SYNC_IN_1 = 0x20,

    IKP_EVENT_INPUT_INTEGRATION_SIG_1 = 0x40,

    IKP_EVENT_INPUT_INTEGRATION_SIG_2 = 0x80,
}

/// <summary>
/// Starts at 1, so a value n matches the size of 4n in its name (VAL_12M is 3); 0, the default of
/// an unset field, matches no member.
/// </summary>
internal enum PCIeKernalBlockSize
{
    IKP_PCIE_KERNAL_BLOCK_SIZE_VAL_4M = 0x1,

    IKP_PCIE_KERNAL_BLOCK_SIZE_VAL_8M,

    IKP_PCIE_KERNAL_BLOCK_SIZE_VAL_12M,

    IKP_PCIE_KERNAL_BLOCK_SIZE_VAL_16M,
}

internal enum ScanType
{
    IKP_SCAN_TYPE_VAL_LINEAR = 0,

    IKP_SCAN_TYPE_VAL_AREA = 1,
}

internal enum ShaftEncoderChanel
{
    IKP_SHAFT_ENCODER_CHANNEL_VAL_A,

    IKP_SHAFT_ENCODER_CHANNLE_VAL_B,
}

/// <summary>
/// Holds only the two bounds of a range, 0 and 1,000,000,000, not a list of choices; the upper
/// bound fits in the int base type.
/// </summary>
internal enum ShaftEncoderDebouncePeriod
{
    IKP_CXP_SHAFT_ENCODER1_DEBOUNCE_PERIOD_MIN = 0,

    IKP_CXP_SHAFT_ENCODER1_DEBOUNCE_PERIOD_MAX = 1000000000,
}

internal enum ShaftEncoderDirection
{
    IKP_CXP_SHAFT_ENCODER_TICK_MODE_FOLLOW_DIRECTION,

    IKP_CXP_SHAFT_ENCODER_TICK_MODE_ANY_DIRECTION,
}

/// <summary>
/// Each value is the exponent of its factor: VAL_8 is 3 and 1 &lt;&lt; 3 = 8, up to VAL_32 at 5.
/// </summary>
internal enum ShaftEncoderMutiplyFactor
{
    IKP_SHAFT_ENCODER_MULTIPLY_FACTOR_VAL_1,

    IKP_SHAFT_ENCODER_MULTIPLY_FACTOR_VAL_2,

    IKP_SHAFT_ENCODER_MULTIPLY_FACTOR_VAL_4,

    IKP_SHAFT_ENCODER_MULTIPLY_FACTOR_VAL_8,

    IKP_SHAFT_ENCODER_MULTIPLY_FACTOR_VAL_16,

    IKP_SHAFT_ENCODER_MULTIPLY_FACTOR_VAL_32,
}

internal enum ShaftEncoderProtectMode
{
    IKP_SHAFT_ENCODER_PROTECT_MODE_VAL_NOT_USE,

    IKP_SHAFT_ENCODER_PROTECT_MODE_VAL_DELETE,

    IKP_SHAFT_ENCODER_PROTECT_MODE_VAL_MEMORIZE,
}

internal enum ShaftEncoderQuadFrequencySourceType
{
    /// 正交
    IKP_SHAFT_ENCODER1_QUAD_FREQUENCY_SOURCE_TYPE_VAL_DOUBLE_CHANNEL,

    /// 单相
    IKP_SHAFT_ENCODER1_QUAD_FREQUENCY_SOURCE_TYPE_VAL_SINGLE_CHANNEL,
}

internal enum ShaftEncoderReverseCompensation
{
    IKP_SHAFT_ENCODER1_REVERSE_COMPENSATION_OFF,

    IKP_SHAFT_ENCODER1_REVERSE_COMPENSATION_ON,
}

/// <summary>
/// BOTH is 0, FORWARD 1 and BACKWARD 2; see IKP_CXP_SHAFT_ENCODER_REVERSE_MODE above for the
/// differing order.
/// </summary>
internal enum ShaftEncoderValidDirection
{
    IKP_SHAFT_ENCODER1_VALID_DIR_BOTH,

    IKP_SHAFT_ENCODER1_VALID_DIR_FORWARD,

    IKP_SHAFT_ENCODER1_VALID_DIR_BACKWARD,
}

internal enum SoftwareTriggerPolarity
{
    IKP_SOFTWARE_TRIGGER_POLARITY_VAL_HIGH,

    IKP_SOFTWARE_TRIGGER_POLARITY_VAL_LOW,
}

internal enum SoftwareTriggerSyncMode
{
    IKP_SOFTWARE_TRIGGER_SYNC_MODE_VAL_DISABLE,

    IKP_SOFTWARE_TRIGGER_SYNC_MODE_VAL_ENABLE,
}

/// <summary>
/// Four methods numbered 0 to 3, while IntegrationMethod has five, 0 to 4, so 4 names an
/// integration method but no strobe method.
/// </summary>
internal enum StrobeMethod
{
    IKP_STROBE_METHOD_VAL_1,

    IKP_STROBE_METHOD_VAL_2,

    IKP_STROBE_METHOD_VAL_3,

    IKP_STROBE_METHOD_VAL_4,
}

internal enum StrobePolarity
{
    IKP_STROBE_POLARITY_VAL_HIGH,

    IKP_STROBE_POLARITY_VAL_LOW,
}

/// <summary>
/// Shares 0, 1, 2, 5, 7 and 8 with IntegrationTriggerSource but not its software value. Here
/// SOFTWARE is 10 and 9 means FRAME_TRANSFER_END, so a value cannot be cast from one enum to the
/// other.
/// </summary>
internal enum StrobeTriggerSource
{
    /// 不使用
    IKP_STROBE_TRIGGER_SOURCE_VAL_INTERNAL,

    /// 使用General Input 1输入
    IKP_STROBE_TRIGGER_SOURCE_VAL_GENERAL_INPUT1,

    /// 使用General Input 2输入
    IKP_STROBE_TRIGGER_SOURCE_VAL_GENERAL_INPUT2,

    IKP_STROBE_TRIGGER_SOURCE_VAL_SHAFT_ENCODER1 = 5,

    IKP_STROBE_TRIGGER_SOURCE_VAL_BOARD_SYNC1 = 7,

    IKP_STROBE_TRIGGER_SOURCE_VAL_BOARD_SYNC2 = 8,

    IKP_STROBE_TRIGGER_SOURCE_VAL_FRAME_TRANSFER_END = 9,

    IKP_STROBE_TRIGGER_SOURCE_VAL_SOFTWARE = 10,

    IKP_STROBE_TRIGGER_SOURCE_VAL_FRAME_TRANSFER_START = 11,
}

public enum TriggerFrameActiveMode
{
    OFF,

    ON,

    /// <summary>The image-grab server's names for the same two values.</summary>
    Logic0 = OFF,

    /// <summary>
    /// Logic1 equals ON (1) just as Logic0 equals OFF (0), so the two names in each pair compare
    /// equal and converting to a name may return either one.
    /// </summary>
    Logic1 = ON,
}
