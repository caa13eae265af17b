/*
 * Declares a settable holder for the sound index Version.
 */
using System;

namespace AlvoRia.Services.DeviceSoundIndexFileSystem
{
    public interface ISoundIndexContainer
    {
        Version SoundIndexVersion { get; set; }
    }
}
