/*
 * Encodes messages as a one-byte type id followed by a protobuf-net body, with the same
 * registration scheme as the JSON serializer. Serialize needs the type registered and Deserialize
 * needs the id registered. Otherwise they return false and leave the output null.
 */
using System;
using System.Collections.Concurrent;
using System.IO;

using ProtoBuf;

namespace SysaLix.Briterio.Network;

public class ProtoBufSerializer : IMessageSerializer
{
    private readonly ConcurrentDictionary<byte, Type> _types = new ConcurrentDictionary<byte, Type>();

    private readonly ConcurrentDictionary<Type, byte> _typeIds = new ConcurrentDictionary<Type, byte>();

    public void Register<T>(byte msgType) where T : IMessage
    {
        Register(msgType, typeof(T));
    }

    private void Register(byte msgType, Type type)
    {
        // TryAdd keeps the first entry, so duplicate registrations are ignored in each map.
        _types.TryAdd(msgType, type);
        _typeIds.TryAdd(type, msgType);
    }

    public bool Serialize(IMessage message, out byte[] data)
    {
        data = null;

        if (!TryGetTypeId(message.GetType(), out var typeId))
        {
            return false;
        }

        using var stream = new MemoryStream();

        stream.WriteByte(typeId);

        Serializer.Serialize(stream, message);

        data = stream.ToArray();
        return true;
    }

    public bool Deserialize(byte[] data, int index, int count, out IMessage message)
    {
        message = null;

        if (!TryGetType(data[index], out var type))
        {
            return false;
        }

        // The stream covers only the body: count - 1 bytes starting just after the id byte at
        // data[index].
        using var stream = new MemoryStream(data, index + 1, count - 1);
        message = (IMessage)Serializer.Deserialize(type, stream);
        return true;
    }

    private bool TryGetType(byte msgType, out Type type)
    {
        return _types.TryGetValue(msgType, out type);
    }

    private bool TryGetTypeId(Type msgType, out byte typeId)
    {
        return _typeIds.TryGetValue(msgType, out typeId);
    }
}
