/*
 * Turns messages into bytes and back using a one-byte type id followed by UTF-8 JSON. Register
 * fills two maps, one from id to type and one from type to id. Serialize needs the message's type
 * in the type-to-id map, and Deserialize needs the id in the id-to-type map. If the entry is
 * missing, the method returns false and leaves its output null.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;

using Newtonsoft.Json;

namespace SysaLix.Briterio.Network;

public class JsonSerializer : IMessageSerializer
{
    private readonly ConcurrentDictionary<byte, Type> _types = new ConcurrentDictionary<byte, Type>();

    private readonly ConcurrentDictionary<Type, byte> _typeIds = new ConcurrentDictionary<Type, byte>();

    public void Register<T>(byte msgType) where T : IMessage
    {
        Register(msgType, typeof(T));
    }

    /// <summary>
    /// TryAdd keeps the first mapping, so registering an id or a type a second time is silently
    /// ignored in that map.
    /// </summary>
    private void Register(byte msgType, Type type)
    {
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

        var json = JsonConvert.SerializeObject(message);

        var bytes = Encoding.UTF8.GetBytes(json);

        stream.Write(bytes, 0, bytes.Length);

        data = stream.ToArray();
        return true;
    }

    public bool Deserialize(byte[] data, int index, int count, out IMessage message)
    {
        message = null;

        // data[index] holds the type id, and the JSON text spans the remaining count - 1 bytes.
        if (!TryGetType(data[index], out var type))
        {
            return false;
        }

        using var stream = new MemoryStream(data, index + 1, count - 1);
        var json = Encoding.UTF8.GetString(data, index + 1, count - 1);
        message = (IMessage)JsonConvert.DeserializeObject(json, type);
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
