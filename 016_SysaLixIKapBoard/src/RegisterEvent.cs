/*
 * Immutable pairing of a native callback event type with the managed delegate for it, so both
 * travel together as one value.
 */
using SysaLix.IKapBoard.ClassLibrary;

namespace SysaLix.IKapBoard
{
    internal readonly struct RegisterEvent
    {
        public CallBackEvents Event
        {
            get;
        }

        public IKapCallBack CallBack
        {
            get;
        }

        public RegisterEvent(CallBackEvents @event, IKapCallBack callBack)
        {
            Event = @event;
            CallBack = callBack;
        }
    }
}
