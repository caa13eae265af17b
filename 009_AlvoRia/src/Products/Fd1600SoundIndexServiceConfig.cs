/*
 * Sound index service settings for the FD1600: the version is read with an FD1600 command, and
 * sound number n is played by sending an active generic-sound system trigger.
 */
using AlvoRia.ComInterfaces;
using AlvoRia.Products.CommonSerialDataCommands;
using AlvoRia.Services.DeviceSoundIndexFileSystem;

namespace AlvoRia.Products
{
	[ContextResolution(typeof(SoundIndexServiceConfig), typeof(FD1600))]
	public class Fd1600SoundIndexServiceConfig : SoundIndexServiceConfig
	{
		public Fd1600SoundIndexServiceConfig()
		{
			CreateReadSoundIndexVersionCommand = FD1600Commands.ReadSoundIndexVersion;

			CreatePlaySoundCommand = n =>
			{
				// Splits n into 4 bytes that become the trigger's file value.
				var fileValue = Utils.SplitInt2Bytes(n, 4);
				return FD1600Commands.SystemTrigger(FD1600Commands.TriggerCodes.GenericSound, FD1600Commands.TriggerActions.Active, fileValue);
			};
		}
	}
}
