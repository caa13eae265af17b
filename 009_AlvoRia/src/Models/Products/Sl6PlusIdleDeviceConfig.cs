/*
 * Sets SL6Plus idle polling: a poll delay of 2000 ms, with the read-software-info command used as
 * the idle check.
 */
using System;
using AlvoRia.ComInterfaces;
using AlvoRia.Services.DeviceIdleMode;
using Unity;

namespace AlvoRia.Models.Products
{
    [ContextResolution(typeof(IdleDeviceConfig), typeof(SL6Plus))]
    public class Sl6PlusIdleDeviceConfig : IdleDeviceConfig
    {
        public Sl6PlusIdleDeviceConfig() : base()
        {
            PollDelay = TimeSpan.FromMilliseconds(2000);

            CreateIdleCheckCommand = SL6PlusCommands.ReadSwInfo;
        }
    }
}
