/*
 * Generic request and response envelopes marked for protobuf-net. Each pairs a session id with
 * either a payload or a success flag, code and text. A connection stamps SessionId before sending,
 * and replies carry the same id back to the waiter.
 */
using ProtoBuf;

namespace SysaLix.Briterio.Network;

[ProtoContract]
public struct Request<T> : ISessionMessage
{
    long __session;
    T __payload;

    public Request()
    {
        __session = 0;
        __payload = default;
    }

    public Request(T payload)
    {
        __session = 0;
        Payload = payload;
    }

    /// <summary>
    /// Protobuf member numbers fix the wire layout, and 1 is the session id in all three types, so
    /// members must not be renumbered.
    /// </summary>
    [ProtoMember(1)]
    public long SessionId { readonly get => __session; set => __session = value; }

    [ProtoMember(2)]
    public T Payload { readonly get => __payload; set => __payload = value; }
}

[ProtoContract]
public struct Response<T> : IReplyMessage
{
    [ProtoMember(1)]
    public long SessionId { get; set; }

    [ProtoMember(2)]
    public bool Success { get; set; }

    [ProtoMember(3)]
    public int Code { get; set; }

    [ProtoMember(4)]
    public string Message { get; set; }

    [ProtoMember(5)]
    public T Data { get; set; }

    /// <summary>
    /// These factories leave SessionId at 0; Reply assigns the real id when sending.
    /// </summary>
    public static Response<T> CreateSuccess(T data) => new Response<T>{ Success = true, Data = data};
    public static Response<T> CreateFault(int code, string message) => new Response<T>{ Success = false, Code = code, Message = message };
} 

[ProtoContract]
public struct Response : IReplyMessage
{
    [ProtoMember(1)]
    public long SessionId { get; set; }

    [ProtoMember(2)]
    public bool Success { get; set; }

    [ProtoMember(3)]
    public int Code { get; set; }

    [ProtoMember(4)]
    public string Message { get; set; }

    public static Response CreateSuccess() => new Response() { Success = true };
    public static Response CreateFault(int code, string message) => new Response() { Success = false, Code = code, Message = message };
} 
