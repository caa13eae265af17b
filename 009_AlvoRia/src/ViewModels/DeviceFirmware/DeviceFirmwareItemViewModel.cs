/*
 * Wraps one firmware file offered for the product and hands itself to OnItemClicked when clicked,
 * so the owning screen can act on the Firmware it carries.
 */
using System;
using AlvoRia.Models.DeviceFirmware;

namespace AlvoRia.ViewModels.DeviceFirmware
{
    /// <summary>
    /// A firmware file offered by the firmware server.
    /// </summary>
    public class DeviceFirmwareItemViewModel
    {
        public DeviceFirmwareItem Firmware { get; }

        public string Name => Firmware.Name;

        public Action<DeviceFirmwareItemViewModel> OnItemClicked { get; set; }

        public DeviceFirmwareItemViewModel(DeviceFirmwareItem firmware)
        {
            Firmware = firmware;
        }

        public void Clicked()
        {
            OnItemClicked?.Invoke(this);
        }
    }
}
