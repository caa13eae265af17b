/*
 * Makes idle-mode checks on MX3Plus devices read software info through MX3PlusCommands.ReadSwInfo,
 * with a poll delay of two seconds.
 */
using AlvoRia.Models.Products;
using AlvoRia.Services.DeviceIdleMode;
using System;

namespace AlvoRia.Products
{
    [ContextResolution(typeof(IdleDeviceConfig), typeof(MX3Plus))]
    public class Mx3PlusIdleDeviceConfig : IdleDeviceConfig
    {
        public Mx3PlusIdleDeviceConfig() : base()
        {
            PollDelay = TimeSpan.FromMilliseconds(2000);
            CreateIdleCheckCommand = MX3PlusCommands.ReadSwInfo;
        }
    }
}
