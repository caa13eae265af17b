/*
 * Supplies one sound-index service configuration for six FDT device types, resolved through the
 * attributes below, whose constructor sets the command factories for reading the sound index
 * version and for playing a sound.
 */
using AlvoRia.Products.CommonSerialDataCommands;
using AlvoRia.Services.DeviceSoundIndexFileSystem;

namespace AlvoRia.Products
{
	[ContextResolution(typeof(SoundIndexServiceConfig), typeof(FDT4))]
	[ContextResolution(typeof(SoundIndexServiceConfig), typeof(FDT5))]
	[ContextResolution(typeof(SoundIndexServiceConfig), typeof(FDT7))]
	[ContextResolution(typeof(SoundIndexServiceConfig), typeof(FDT4Octans))]
	[ContextResolution(typeof(SoundIndexServiceConfig), typeof(FDT5Octans))]
	[ContextResolution(typeof(SoundIndexServiceConfig), typeof(FDT7Octans))]
	public class FdtxSoundIndexServiceConfig : SoundIndexServiceConfig
	{
		public FdtxSoundIndexServiceConfig()
		{
			CreateReadSoundIndexVersionCommand = FDT5Commands.ReadSoundIndexVersion;
			CreatePlaySoundCommand = fileValue =>
			{
				// The file value is split into four bytes, which form the payload of a
				// generic-sound system trigger with the active action.
				var fileValueBytes = Utils.SplitInt2Bytes(fileValue, 4);

				return FDT5Commands.SystemTrigger(FDT5Commands.TriggerCodes.GenericSound, FDT5Commands.TriggerActions.Active, fileValueBytes);
			};
		}
	}


}
