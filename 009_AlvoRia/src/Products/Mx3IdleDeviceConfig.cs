/*
 * Makes idle-mode checks on MX3 devices read software info through MX3Commands.ReadSwInfo, with a
 * poll delay of two seconds.
 */
using AlvoRia.Models.Products;
using AlvoRia.Services.DeviceIdleMode;
using System;

namespace AlvoRia.Products
{
    [ContextResolution(typeof(IdleDeviceConfig), typeof(MX3))]
    public class Mx3IdleDeviceConfig : IdleDeviceConfig
    {
        public Mx3IdleDeviceConfig() : base()
        {
            PollDelay = TimeSpan.FromMilliseconds(2000);
            CreateIdleCheckCommand = MX3Commands.ReadSwInfo;
        }
    }
}
