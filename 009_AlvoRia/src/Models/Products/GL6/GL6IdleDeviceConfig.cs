/*
 * Supplies GL6 idle-mode settings: a two-second poll delay and a factory that produces the
 * idle-check command.
 */
using AlvoRia.Services.DeviceIdleMode;
using System;

namespace AlvoRia.Models.Products.GL6
{
    [ContextResolution(typeof(IdleDeviceConfig), typeof(AlvoRia.Models.Products.GL6.GL6))]
    public class GL6IdleDeviceConfig : IdleDeviceConfig
    {
        public GL6IdleDeviceConfig()
        {
            PollDelay = TimeSpan.FromMilliseconds(2000);
            // The lambda calls ReadSwInfo anew on each invocation rather than sharing one command
            // instance.
            CreateIdleCheckCommand = ()
                => AlvoRia.Services.DeviceCommands.Products.GL6Commands.ReadSwInfo();
        }
    }
}
