/*
 * Declares pushing sound file bytes to a selected position for a product id. Events report
 * completion, failure with a string, and progress as a double.
 */
using System;

namespace AlvoRia.Services.DeviceSoundFiles
{
    public interface IDeviceSoundFileService
    {
        event EventHandler DeviceSoundFileComplete;
        event EventHandler<string> DeviceSoundFileFailed;
        event EventHandler<double> DeviceSoundFileProgress;

        void PushSoundFile(byte[] soundFile, short selectedPosition, int productId);
    }
}
