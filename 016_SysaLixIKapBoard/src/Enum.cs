/*
 * Public names for native constants: each member casts a native value, so both carry the same
 * number and convert either way.
 */
using System;

namespace SysaLix.IKapBoard
{
    public enum DeviceType : uint
    {
        All = (uint)ClassLibrary.BoardType.IKBoardALL,
        USB = (uint)ClassLibrary.BoardType.IKBoardUSB30,
        PCIE = (uint)ClassLibrary.BoardType.IKBoardPCIE
    }

    enum InputEnum
    {
        GenericInput_1 = 2,
        GenericInput_2 = 4,
    }

    public delegate void IKapCallBack(IntPtr param);

    public enum InputEdge : uint
    {
        /// <summary>
        /// The edge values are the callback event flags themselves, so an InputEdge can be cast
        /// straight back to the event to register.
        /// </summary>
        FALLING_EDGE = (uint)ClassLibrary.CallBackEvents.IKEvent_INPUT_FALLING_EDGE,
        RISING_EDGE = (uint)ClassLibrary.CallBackEvents.IKEVENT_INPUT_RISING_EDGE,

        /// <summary>
        /// The image-grab server's default trigger-end edge; the same as CaptureBoard's default.
        /// </summary>
        CC1 = RISING_EDGE
    }
}
