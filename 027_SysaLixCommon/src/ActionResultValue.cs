using System;

namespace SysaLix.Common
{
    /// <summary>
    /// A value-type <see cref="IActionResult"/>; default(ActionResultValue) is a fault with code 0.
    /// </summary>
    public readonly struct ActionResultValue : IActionResult
    {
        public static ActionResultValue OK => new ActionResultValue(true, 0, null, null);

        public bool Success { get; }
        public int Code { get; }
        public string Message { get; }
        public Exception Exception { get; }

        public ActionResultValue(bool success, int code, string message, Exception ex = null)
        {
            Success = success;
            Code = code;
            Message = message;
            Exception = ex;
        }

        public ActionResultValue(int code, string message, Exception ex = null) : this(false, code, message, ex)
        {
        }

        public ActionResultValue(IActionResult result) : this(result.Success, result.Code, result.Message, result.Exception)
        {
        }

        public static ActionResultValue CreateFault(int code, string message, Exception ex = null) => new ActionResultValue(code, message, ex);

        public static ActionResultValue CreateFault(int code, Exception ex) => new ActionResultValue(code, ex?.Message, ex);

        public static implicit operator bool(ActionResultValue result) => result.Success;

    }

    public readonly struct ActionResultValue<T> : IActionResult<T>
    {
        public bool Success { get; }
        public int Code { get; }
        public string Message { get; }
        public Exception Exception { get; }
        public T Data { get; }

        public ActionResultValue(T data, bool success, int code, string message, Exception ex = null)
        {
            Data = data;
            Success = success;
            Code = code;
            Message = message;
            Exception = ex;
        }

        public ActionResultValue(T data) : this(data, true, 0, null)
        {
        }

        public ActionResultValue(int code, string message = null, Exception ex = null) : this(default, false, code, message, ex)
        {
        }

        public ActionResultValue(IActionResult result)
            : this(result is IActionResult<T> typed ? typed.Data : default, result.Success, result.Code, result.Message, result.Exception)
        {
        }

        public static ActionResultValue<T> CreateSuccess(T data) => new ActionResultValue<T>(data);

        public static ActionResultValue<T> CreateFault(int code, string message = null, Exception ex = null) => new ActionResultValue<T>(code, message, ex);

        public static implicit operator bool(ActionResultValue<T> result) => result.Success;

        public static implicit operator ActionResultValue<T>(ActionResult<T> result) => new ActionResultValue<T>(result);

    }
}
