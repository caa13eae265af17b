/*
 * Supplies the version-read and play-sound command factories that DeviceSoundIndexService copies
 * in its constructor.
 */
using AlvoRia.ComInterfaces;
using AlvoRia.Products.CommonSerialDataCommands;
using System;

namespace AlvoRia.Services.DeviceSoundIndexFileSystem
{
    public class SoundIndexServiceConfig
    {
        public Func<ReadSwInfoCommand> CreateReadSoundIndexVersionCommand { get; set; }
        public Func<uint, SerialDataCommand> CreatePlaySoundCommand { get; set; }

    }
}
