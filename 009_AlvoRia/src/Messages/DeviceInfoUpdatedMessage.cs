/*
 * A message that carries a DeviceInfo, which is set once in the constructor because the property
 * has no setter.
 */
using AlvoRia.Models.Products;

namespace AlvoRia.Messages
{
    public class DeviceInfoUpdatedMessage
    {
        public DeviceInfo DeviceInfo { get; }

        public DeviceInfoUpdatedMessage(DeviceInfo deviceInfo)
        {
            DeviceInfo = deviceInfo;
        }
    }
}
