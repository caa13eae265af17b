/*
 * Declares playback of a file given by path, with events for start, stop, error and elapsed time
 * as a long.
 */
using System;

namespace AlvoRia.Services.DeviceSoundFiles
{
    public interface IAudioPlayer
    {
        event EventHandler<long> OnPlayerElapsedTimeChanged;
        event EventHandler OnPlayerStarted;
        event EventHandler OnPlayerStopped;
        event EventHandler OnPlayerError;
        void StartPlaying(string filePath);
        void StopPlaying();
    }
}
