/*
 * Converts messages to bytes and back; Deserialize reads count bytes starting at index.
 */
namespace DaldeZo.Network
{
    public interface IMessageSerializer
    {
        byte[] Serialize(IMessage message);
        IMessage Deserialize(byte[] data, int index, int count);
    }
}
