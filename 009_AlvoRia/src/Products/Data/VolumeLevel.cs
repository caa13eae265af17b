/*
 * Stores the volume byte found at data index 2 of a reply, or a value set through SetValue.
 */
using AlvoRia.ComInterfaces;

namespace AlvoRia.Products.Data
{
    public class VolumeLevel : SerialDataCommandResponse
    {
        public VolumeLevel() { }
        public VolumeLevel(SlProtocolMessage message)
        {
            SetValue(message.Data[2]);
        }

        public byte Value { get; private set; }

        public void SetValue(byte value)
        {
            Value = value;
        }
    }
}
