using System;

namespace SysaLix.Common
{
    public class ActionResult : IActionResult
    {
        public static ActionResult OK { get; } = new ActionResult();

        public bool Success { get; }
        public int Code { get; }
        public string Message { get; }
        public Exception Exception { get; }

        protected ActionResult()
        {
            Success = true;
        }

        public ActionResult(int code, string message) : this(code, message, null)
        {
        }

        public ActionResult(int code, Exception ex) : this(code, ex?.Message, ex)
        {
        }

        public ActionResult(int code, string message, Exception ex)
        {
            Code = code;
            Message = message;
            Exception = ex;
        }

        public ActionResult(IActionResult result)
        {
            Success = result.Success;
            Code = result.Code;
            Message = result.Message;
            Exception = result.Exception;
        }

        public static implicit operator bool(ActionResult result) => result != null && result.Success;

    }

    public class ActionResult<T> : ActionResult, IActionResult<T>
    {
        public T Data { get; }

        public ActionResult(T serviceInstance)
        {
            Data = serviceInstance;
        }

        public ActionResult(int code, string message) : base(code, message)
        {
        }

        public ActionResult(int code, Exception ex) : base(code, ex)
        {
        }

        public ActionResult(int code, string message, Exception ex) : base(code, message, ex)
        {
        }

        public ActionResult(IActionResult result) : base(result)
        {
            if (result is IActionResult<T> typed)
                Data = typed.Data;
        }
    }
}
