/*
 * Marker and session interfaces that the serializers and the connection use to route requests and
 * replies by session id.
 */
namespace SysaLix.Briterio.Network;

public interface IMessage
{
}

public interface IReplyMessage : IMessage
{
    long SessionId { get; set; }
}

public interface ISessionMessage : IMessage
{
    long SessionId { get; set; }
}

public interface IMessageSerializer
{
    bool Serialize(IMessage message, out byte[] data);

    bool Deserialize(byte[] data, int index, int count, out IMessage message);
}
