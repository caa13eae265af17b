/*
 * Idle-mode settings shared by the six FDT product types named in the ContextResolution
 * attributes: a 2000 ms poll delay, with a hardware-version read as the idle check command.
 */
using System;
using AlvoRia.Services.DeviceIdleMode;

namespace AlvoRia.Products
{
	[ContextResolution(typeof(IdleDeviceConfig), typeof(FDT4))]
	[ContextResolution(typeof(IdleDeviceConfig), typeof(FDT5))]
	[ContextResolution(typeof(IdleDeviceConfig), typeof(FDT7))]
	[ContextResolution(typeof(IdleDeviceConfig), typeof(FDT4Octans))]
	[ContextResolution(typeof(IdleDeviceConfig), typeof(FDT5Octans))]
	[ContextResolution(typeof(IdleDeviceConfig), typeof(FDT7Octans))]
	public class FDTxIdleDeviceConfig : IdleDeviceConfig
	{
		public FDTxIdleDeviceConfig()
		{
			PollDelay = TimeSpan.FromMilliseconds(2000);
			CreateIdleCheckCommand = FDT5Commands.ReadHwVersion;
		}
	}
}
