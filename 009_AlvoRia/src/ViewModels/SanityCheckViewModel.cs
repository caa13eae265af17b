/*
 * Polls the monitor for Bluetooth and location while the screen is resumed, mirrors each missing
 * feature into description and button texts for the view, and navigates away once every feature is
 * on. OnResume starts a fire-and-forget loop with a fresh cancellation token; OnStopping and
 * Dispose cancel it, which ends the loop quietly. Each round checks, refreshes the texts, then
 * either continues to sign-in or the root screen, or waits CheckIntervalMs before the next round.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.Contracts;
using ValviMex.Localization;
using ValviMex.MessengerHub;
using AlvoRia.Messages;
using AlvoRia.Services;
using AlvoRia.Services.App;
using AlvoRia.Services.SystemFeatureMonitor;
using AlvoRia.Services.User;

namespace AlvoRia.ViewModels
{
    /// <summary>
    /// Checks Bluetooth and location while shown. A missing feature gets a description and a
    /// button text (null hides them); once everything is on, the signed-in user goes on to the
    /// root screen and everyone else to sign-in.
    /// </summary>
    public class SanityCheckViewModel : ViewModel
    {
        /// <summary>
        /// Pause between two checks while a feature is still missing.
        /// </summary>
        private const int CheckIntervalMs = 2000;

        private readonly ISystemFeatureMonitorService monitor;
        private readonly IBluetoothLE bluetoothLE;
        private readonly IApp app;
        private readonly IUserService userService;
        private readonly ILocalizer localizer;
        private readonly IMessengerHub messengerHub;
        /// <summary>
        /// Replaced on every resume and null until the first one, which is why both cancel calls
        /// use the null-conditional operator.
        /// </summary>
        private CancellationTokenSource checkCancellationTokenSource;

        private string bleErrorDescription;
        private string btnBleErrorText;
        private string locationErrorDescription;
        private string btnLocationErrorText;

        public string BleErrorDescription
        {
            get => bleErrorDescription;
            set => SetProperty(ref bleErrorDescription, value);
        }

        public string BtnBleErrorText
        {
            get => btnBleErrorText;
            set => SetProperty(ref btnBleErrorText, value);
        }

        public string LocationErrorDescription
        {
            get => locationErrorDescription;
            set => SetProperty(ref locationErrorDescription, value);
        }

        public string BtnLocationErrorText
        {
            get => btnLocationErrorText;
            set => SetProperty(ref btnLocationErrorText, value);
        }

        public SanityCheckViewModel(ISystemFeatureMonitorService monitor, IBluetoothLE bluetoothLE, IApp app,
                                    IUserService userService, ILocalizer localizer, IMessengerHub messengerHub)
        {
            this.monitor = monitor;
            this.bluetoothLE = bluetoothLE;
            this.app = app;
            this.userService = userService;
            this.localizer = localizer;
            this.messengerHub = messengerHub;
        }

        protected override void OnResume()
        {
            checkCancellationTokenSource = new CancellationTokenSource();
            // Not awaited: OnResume returns at once while the loop keeps running.
            CheckUntilAllFeaturesAreOn(checkCancellationTokenSource.Token);
        }

        protected override void OnStopping()
        {
            checkCancellationTokenSource?.Cancel();
        }

        private async void CheckUntilAllFeaturesAreOn(CancellationToken cancellationToken)
        {
            try
            {
                while (true)
                {
                    var allFeaturesAreOn = await monitor.CheckAllFeatures(cancellationToken);
                    // Runs before the all-on test too, so a final successful round clears any
                    // texts still shown.
                    ShowMissingFeatures();
                    if (allFeaturesAreOn)
                    {
                        // Continue gets no token, so a stop arriving after this point does not
                        // hold back the navigation.
                        await Continue();
                        return;
                    }

                    // Cancellation during this pause or the check throws
                    // OperationCanceledException, which is caught below; other exceptions are not.
                    await Task.Delay(CheckIntervalMs, cancellationToken);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        private void ShowMissingFeatures()
        {
            // An emulator has no Bluetooth radio to turn on, as in the monitor's check.
            var isBluetoothOff = !app.IsEmulator && bluetoothLE.State != BluetoothState.On;
            // SetProperty raises PropertyChanged only on a change, so repeated rounds with an
            // unchanged state notify nothing.
            BleErrorDescription = isBluetoothOff ? localizer["BLUETOOTH_IS_OFF"] : null;
            BtnBleErrorText = isBluetoothOff ? localizer["BLUETOOTH_SETTINGS"] : null;

            // Off asks for the location settings, NotPermitted for the app settings; any other
            // state clears both texts.
            switch (monitor.LocationWhenInUseState)
            {
                case SystemFeatureState.Off:
                    LocationErrorDescription = localizer["LOCATION_IS_OFF"];
                    BtnLocationErrorText = localizer["LOCATION_SETTINGS"];
                    break;

                case SystemFeatureState.NotPermitted:
                    LocationErrorDescription = localizer["LOCATION_PERMISSION_DENIED"];
                    BtnLocationErrorText = localizer["APP_SETTINGS"];
                    break;

                default:
                    LocationErrorDescription = null;
                    BtnLocationErrorText = null;
                    break;
            }
        }

        /// <summary>
        /// A user whose saved credentials still verify skips sign-in.
        /// </summary>
        private async Task Continue()
        {
            // Example: LocalLogin returns true, so next is RootViewModel; if it returns false,
            // next is LoginViewModel.
            var next = await userService.LocalLogin() ? typeof(RootViewModel) : typeof(LoginViewModel);
            await messengerHub.PublishAsync(this, new PushViewModelMessage(next, PushSettings.DisposeSource));
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Also cancels here, so a loop still running ends even when the screen is disposed
            // without being stopped first.
            checkCancellationTokenSource?.Cancel();
        }
    }
}
