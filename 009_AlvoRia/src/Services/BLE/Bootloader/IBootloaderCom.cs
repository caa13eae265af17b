using AlvoRia.ComInterfaces;

namespace AlvoRia.Services.BLE.Bootloader
{
    /// <summary>
    /// The link to a device's BLE bootloader, which speaks bootloader frames.
    /// </summary>
    public interface IBootloaderCom : IComIf
    {
        void UnRegisterCharacteristicsListeners();
    }
}
