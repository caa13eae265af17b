/*
 * Makes idle-mode checks on S3000 devices read software info through S3000Commands.ReadSwInfo,
 * with a poll delay of two seconds.
 */
using AlvoRia.Models.Products;
using AlvoRia.Services.DeviceIdleMode;
using System;

namespace AlvoRia.Products
{
    [ContextResolution(typeof(IdleDeviceConfig), typeof(S3000))]
    public class S3000IdleDeviceConfig : IdleDeviceConfig
    {
        public S3000IdleDeviceConfig() : base()
        {
            PollDelay = TimeSpan.FromMilliseconds(2000);
            CreateIdleCheckCommand = S3000Commands.ReadSwInfo;
        }
    }
}
