/*
 * Declares recording to a file path, with events for start, stop, error and elapsed time.
 * StopRecording reports its outcome as a bool, and IsWaveFile checks a FileInfo.
 */
using System;
using System.IO;

namespace AlvoRia.Services.DeviceSoundFiles
{
    public interface IAudioRecorder
    {
        event EventHandler<long> OnElapsedTimeChanged;
        event EventHandler OnRecordingStarted;
        event EventHandler OnRecordingStopped;
        event EventHandler OnError;

        void StartRecording(string filePath);
        bool StopRecording();
        bool IsWaveFile(FileInfo fileInfo);
    }
}
