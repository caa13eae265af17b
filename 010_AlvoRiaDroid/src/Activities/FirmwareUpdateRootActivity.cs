using Android.App;
using Android.Content.PM;
using Android.Hardware.Usb;
using Android.OS;
using Android.Views;
using Android.Widget;
using AlvoRia.Services.App;
using AlvoRia.ViewModels.DeviceFirmware;

namespace AlvoRia.Droid.Activities
{
    /// <summary>
    /// Firmware update over USB: the instructions until a unit is plugged in, then the unit's
    /// firmware information with the buttons to write firmware or sound files, and a close button
    /// that lets the unit go. Android starts it when a unit is plugged in; while it is on top, the
    /// unit's restarts during an update come to it again.
    /// </summary>
    [Activity(
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        ResizeableActivity = true,
        LaunchMode = LaunchMode.SingleTop
    )]
    [IntentFilter(new[] { UsbManager.ActionUsbDeviceAttached })]
    [MetaData(UsbManager.ActionUsbDeviceAttached, Resource = "@xml/device_filter")]
    public class FirmwareUpdateRootActivity : AppCompatViewModelActivity<FirmwareUpdateRootViewModel>
    {
        private TextView instructionsText;
        private TextView firmwareInfoText;
        private Button updateFirmwareButton;
        private Button downloadSoundFilesButton;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_firmware_update);

            instructionsText = FindViewById<TextView>(Resource.Id.instructionsText);
            instructionsText.Text = ViewModel.Instructions;
            firmwareInfoText = FindViewById<TextView>(Resource.Id.firmwareInfoText);
            updateFirmwareButton = FindViewById<Button>(Resource.Id.updateFirmwareBtn);
            updateFirmwareButton.Click += (s, a) => ViewModel.FirmwareUpdateViewModel?.FirmwareUpdateButtonClicked();
            downloadSoundFilesButton = FindViewById<Button>(Resource.Id.downloadSoundFilesBtn);
            downloadSoundFilesButton.Click += (s, a) => ViewModel.FirmwareUpdateViewModel?.PushSoundFileButtonClicked();
            var closeButton = FindViewById<Button>(Resource.Id.closeBtn);
            closeButton.Text = ViewModel.ButtonText;
            closeButton.Click += (s, a) => ViewModel.Disconnect();

            ShowFirmwareUpdate();
            InitializeToolbar(this, ViewModel.Title, true, true);

            ViewModel.OnUSBConnected = () => RunOnUiThread(StartFirmwareUpdate);
            ViewModel.InitializeFirmwareUpdate();
        }

        protected override void OnViewModelPropertyInvalidatedInMainThread(string propertyName)
        {
            if (propertyName == nameof(FirmwareUpdateRootViewModel.Instructions))
            {
                instructionsText.Text = ViewModel.Instructions;
            }
        }

        /// <summary>
        /// A unit is plugged in: its firmware update view model comes from the unit's scope.
        /// </summary>
        private void StartFirmwareUpdate()
        {
            var firmwareUpdateViewModel = ((IApp)Application).IocManager.Resolve<FirmwareUpdateViewModel>();
            ViewModel.FirmwareUpdateViewModel = firmwareUpdateViewModel;
            firmwareUpdateViewModel.PropertyChanged += (s, a) => RunOnUiThread(ShowFirmwareUpdate);
            firmwareUpdateViewModel.Prepare();
            ShowFirmwareUpdate();
        }

        private void ShowFirmwareUpdate()
        {
            var firmwareUpdateViewModel = ViewModel.FirmwareUpdateViewModel;
            var visibility = firmwareUpdateViewModel == null ? ViewStates.Gone : ViewStates.Visible;
            firmwareInfoText.Visibility = visibility;
            updateFirmwareButton.Visibility = visibility;
            downloadSoundFilesButton.Visibility = visibility;
            if (firmwareUpdateViewModel != null)
            {
                firmwareInfoText.Text = firmwareUpdateViewModel.InfoDescription;
                updateFirmwareButton.Text = firmwareUpdateViewModel.BtnUpdateFirmware;
                downloadSoundFilesButton.Text = firmwareUpdateViewModel.BtnDownloadSoundFiles;
            }
        }
    }
}
