/*
 * Idle-mode settings for MX2, SL1 and SL2: a 2000 ms poll delay, with a software-info read as the
 * idle check command.
 */
using System;
using AlvoRia.Services.DeviceIdleMode;

namespace AlvoRia.Products
{
	[ContextResolution(typeof(IdleDeviceConfig), typeof(MX2))]
	[ContextResolution(typeof(IdleDeviceConfig), typeof(SL1))]
	[ContextResolution(typeof(IdleDeviceConfig), typeof(SL2))]
	public class Mx2FamilyIdleDeviceConfig : IdleDeviceConfig
	{
		public Mx2FamilyIdleDeviceConfig()
		{
			PollDelay = TimeSpan.FromMilliseconds(2000);
			CreateIdleCheckCommand = MX2FamilyCommands.ReadSwInfo;
		}
	}
}
