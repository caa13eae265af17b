/*
 * Shows and changes the device's speaker volume. OnPrepare takes the current value from the volume
 * service, and SetVolume updates the view at once and then sends the value. A failed send restores
 * the earlier value and shows a toast. One token source, created with the view model and cancelled
 * on Dispose, covers all sends.
 */
using System;
using System.Threading;
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using ValviMex.Localization;
using ValviMex.Logging.AppCenter;
using AlvoRia.Services.DeviceVolume;

namespace AlvoRia.ViewModels
{
    /// <summary>
    /// Sets the device's speaker volume within the product's range. The volume read when the
    /// device connected is shown first.
    /// </summary>
    [ViewModelPresentation(PrimaryTextKey = "VOLUME", SubTextKey = "VOLUME_DESCRIPTION", Image = "ic_voice_station")]
    public class DeviceVolumeControlViewModel : ViewModel
    {
        private readonly IDeviceSetVolumeService deviceSetVolumeService;
        private readonly ILocalizer localizer;
        private readonly IUserDialogs userDialogs;
        private readonly ILogger logger;
        /// <summary>
        /// Shared by every SetVolume call and cancelled only in Dispose.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// The label's localization key is chosen by the service.
        /// </summary>
        public string VolumeText => localizer[deviceSetVolumeService.TextKey];
        public int MinVolume => deviceSetVolumeService.MinVolume;
        public int MaxVolume => deviceSetVolumeService.MaxVolume;

        private int volume;
        public int Volume
        {
            get => volume;
            private set => SetProperty(ref volume, value);
        }

        public DeviceVolumeControlViewModel(IDeviceSetVolumeService deviceSetVolumeService, ILocalizer localizer, IUserDialogs userDialogs, ILogger logger)
        {
            this.deviceSetVolumeService = deviceSetVolumeService;
            this.localizer = localizer;
            this.userDialogs = userDialogs;
            this.logger = logger;
            cancellationTokenSource = new CancellationTokenSource();
        }

        protected override void OnPrepare()
        {
            Title = localizer["VOLUME"];
            Volume = deviceSetVolumeService.Volume;
        }

        /// <summary>
        /// Sends the volume to the device; on failure the view goes back to the volume the
        /// device had.
        /// </summary>
        public async void SetVolume(int volume)
        {
            int previous = Volume;
            // The new value is shown before the device confirms it; previous keeps the value to
            // restore on failure.
            Volume = volume;
            try
            {
                // A cancellation, which only Dispose causes, is ignored and keeps the new value on
                // screen; any other error reverts it.
                await deviceSetVolumeService.SetVolumeAsync(volume, cancellationTokenSource.Token);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                logger.LogError(e);
                Volume = previous;
                userDialogs.Toast(localizer["COMMUNICATION_ERROR"]);
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Cancels any send still in flight before the source is disposed.
            cancellationTokenSource.Cancel();
            cancellationTokenSource.Dispose();
        }
    }
}
