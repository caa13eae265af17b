/*
 * Holds the command factories and sizes used to write sound files to a device.
 * DeviceSoundFileService uses the enter and exit config, erase, write info and write block
 * factories. It subtracts FileHeaderSize from the file length to get the sample count, and passes
 * MaxBlockSize when cutting the file into blocks.
 */
using AlvoRia.ComInterfaces;
using System;
using System.Collections.Generic;

namespace AlvoRia.Services.DeviceSoundFiles
{
    public class SoundFileConfig
    {
        public Func<SerialDataCommand> CreateEnterConfigModeCommand { get; set; }
        public Func<SerialDataCommand> CreateExitConfigModeCommand { get; set; }
        public Func<byte[], SerialDataCommand> CreateEraseVoiceMessageCommand { get; set; }
        public Func<byte[], SerialDataCommand> CreateWriteVoiceMessageInfoCommand { get; set; }
        public Func<SerialDataCommand> CreateReadVoiceMessageInfoCommand { get; set; }
        public Func<byte[], SerialDataCommand> CreateWriteVoiceMessageBlockCommand { get; set; }
        public Func<SerialDataCommand> CreateReadVoiceMessageBlockCommand { get; set; }
        public Func<SerialDataCommand> LoginCommand { get; set; }

        public int MessageSize { get; set; }
        public List<string> Messages { get; set; }
        public int FileHeaderSize { get; set; }
        public int MaxBlockSize { get; set; }
    }
}
