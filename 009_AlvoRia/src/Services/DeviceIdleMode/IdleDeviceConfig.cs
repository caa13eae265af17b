/*
 * Supplies the idle-check command factory and the pause between polls for IdleModeService.
 */
using AlvoRia.ComInterfaces;
using System;

namespace AlvoRia.Services.DeviceIdleMode
{
    public class IdleDeviceConfig
    {
        public Func<SerialDataCommand> CreateIdleCheckCommand { get; set; }
        public TimeSpan PollDelay { get; set; }
    }
}
