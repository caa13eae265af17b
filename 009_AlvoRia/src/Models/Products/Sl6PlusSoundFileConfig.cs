/*
 * Builds the SL6Plus sound-file settings. These are the enter and exit config-mode commands, the
 * voice-message erase, info and block read/write commands, the size limits, and the localized
 * names of the eight message slots.
 */
using System.Collections.Generic;
using ValviMex.Localization;
using AlvoRia.ComInterfaces;
using AlvoRia.Products;
using AlvoRia.Services.DeviceSoundFiles;
using Unity;

namespace AlvoRia.Models.Products
{
    [ContextResolution(typeof(SoundFileConfig), typeof(SL6Plus))]
    public class Sl6PlusSoundFileConfig : SoundFileConfig
    {
        public Sl6PlusSoundFileConfig(ILocalizer localizer)
        {
            // Entering config mode uses SL6Commands, while every other command set here comes from
            // SL6PlusCommands.
            CreateEnterConfigModeCommand = SL6Commands.EnterUSBConfigMode;
            CreateExitConfigModeCommand = SL6PlusCommands.ExitUSBConfigMode;
            CreateEraseVoiceMessageCommand = SL6PlusCommands.EraseVoiceMessage;
            CreateWriteVoiceMessageInfoCommand = SL6PlusCommands.WriteVoiceMessageInfo;
            CreateReadVoiceMessageInfoCommand = SL6PlusCommands.ReadVoiceMessageInfo;
            CreateWriteVoiceMessageBlockCommand = SL6PlusCommands.WriteVoiceMessageBlock;
            CreateReadVoiceMessageBlockCommand = SL6PlusCommands.ReadVoiceMessageBlock;
            MessageSize = 255;
            FileHeaderSize = 44;
            MaxBlockSize = 32;

            // The eight names are looked up through the localizer once, during construction, so
            // later language changes do not alter this list.
            Messages = new List<string>
            {
                localizer["SOUND_FILE_CAR_MESSAGE"],
                localizer["SOUND_FILE_ALARM_MESSAGE_ONE"],
                localizer["SOUND_FILE_ALARM_MESSAGE_TWO"],
                localizer["SOUND_FILE_ALARM_MESSAGE_THREE"],
                localizer["SOUND_FILE_ALARM_MESSAGE_FOUR"],
                localizer["SOUND_FILE_ALARM_MESSAGE_FIVE"],
                localizer["SOUND_FILE_ALARM_MESSAGE_SIX"],
                localizer["SOUND_FILE_FIRE_MODE_MESSAGE"],
            };
        }
    }
}
