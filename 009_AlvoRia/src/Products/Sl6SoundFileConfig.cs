/*
 * Supplies the SL6 voice message settings: SL6Commands factories for entering and leaving USB
 * config mode and for erasing, writing and reading voice message info and blocks, the fixed
 * message, header and block sizes, and a list of eight localized message names.
 */
using System.Collections.Generic;
using ValviMex.Localization;
using AlvoRia.Services.DeviceConfigurationBackup;
using AlvoRia.Services.DeviceSoundFiles;

namespace AlvoRia.Products
{
    [ContextResolution(typeof(SoundFileConfig), typeof(SL6))]
    public class Sl6SoundFileConfig : SoundFileConfig
    {
        public Sl6SoundFileConfig(ILocalizer localizer)
        {
            this.CreateEnterConfigModeCommand = SL6Commands.EnterUSBConfigMode;

            this.CreateExitConfigModeCommand = SL6Commands.ExitUSBConfigMode;

            this.CreateEraseVoiceMessageCommand = SL6Commands.EraseVoiceMessage;

            this.CreateWriteVoiceMessageInfoCommand = SL6Commands.WriteVoiceMessageInfo;

            this.CreateReadVoiceMessageInfoCommand = SL6Commands.ReadVoiceMessageInfo;

            this.CreateWriteVoiceMessageBlockCommand = SL6Commands.WriteVoiceMessageBlock;

            this.CreateReadVoiceMessageBlockCommand = SL6Commands.ReadVoiceMessageBlock;

            //constant for SL6
            this.MessageSize = 255;
            // Block transfers are capped at 32 per write or read command.
            this.FileHeaderSize = 44;
            this.MaxBlockSize = 32;

            // The names are resolved through the localizer once, when the config is constructed.
            // They are stored as plain strings, so a later language change does not update this
            // list.
            this.Messages = new List<string>() {
                localizer["SOUND_FILE_CAR_MESSAGE"],
                localizer["SOUND_FILE_ALARM_MESSAGE_ONE"],
                localizer["SOUND_FILE_ALARM_MESSAGE_TWO"],
                localizer["SOUND_FILE_ALARM_MESSAGE_THREE"],
                localizer["SOUND_FILE_ALARM_MESSAGE_FOUR"],
                localizer["SOUND_FILE_ALARM_MESSAGE_FIVE"],
                localizer["SOUND_FILE_ALARM_MESSAGE_SIX"],
                localizer["SOUND_FILE_FIRE_MODE_MESSAGE"]
            };
        }
    }
}
