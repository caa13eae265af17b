/*
 * Configures SL6 idle detection to poll every 2000 ms, using the software info read as the check
 * command.
 */
using System;
using AlvoRia.Services.DeviceIdleMode;

namespace AlvoRia.Products
{
    [ContextResolution(typeof(IdleDeviceConfig), typeof(SL6))]
    public class SL6IdleDeviceConfig : IdleDeviceConfig
    {
        public SL6IdleDeviceConfig()
        {
            this.PollDelay = TimeSpan.FromMilliseconds(2000);
            this.CreateIdleCheckCommand = SL6Commands.ReadSwInfo;
        }
    }

}
