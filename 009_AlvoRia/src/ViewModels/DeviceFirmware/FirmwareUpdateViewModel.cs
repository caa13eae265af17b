/*
 * Drives firmware and sound file uploads to a device on USB and reports their progress and
 * results. OnPrepare subscribes to the firmware and sound file services, reads the device's USB
 * info, builds the info text and copies the bootloader model and type into the product's
 * DeviceInfo. Each button enters a product scope, subscribes once to the message carrying the
 * picked file and pushes the file picker screen. A picked file starts the firmware load or the
 * sound file push, and the outcome arrives back through the service events, which update the text,
 * close the progress dialog and show an alert. Dispose detaches all handlers and releases both
 * subscriptions.
 */
using Acr.UserDialogs;
using ValviMex.Localization;
using ValviMex.Logging.AppCenter;
using ValviMex.MessengerHub;
using AlvoRia.Messages;
using AlvoRia.Models.Products;
using AlvoRia.Services.App;
using AlvoRia.Services.DeviceFirmware.USBDevice;
using AlvoRia.Services.DeviceSoundFiles;
using AlvoRia.Services.USB;
using AlvoRia.ViewModels.DeviceSoundFiles;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace AlvoRia.ViewModels.DeviceFirmware
{
    public class FirmwareUpdateViewModel : ViewModel
    {
        #region Fields

        private readonly IProduct product;
        private readonly IDeviceFirmwareService deviceFirmwareService;
        private readonly IDeviceSoundFileService soundDevice;
        private readonly ILocalizer localizer;
        private readonly IMessengerHub messengerHub;
        private readonly IUserDialogs userDialogs;
        private readonly Microsoft.Extensions.Logging.ILogger logger;
        private readonly IApp app;

        private string infoDescription;
        private string btnUpdateFirmware;
        private string btnDownloadSoundFiles;
        /// <summary>
        /// Created only when a sound file push starts; every handler that touches it checks for
        /// null first.
        /// </summary>
        private IProgressDialog progressDialog;

        /// <summary>
        /// Subscription tokens for the picker results; each is null until its button has been
        /// clicked and is replaced on every click.
        /// </summary>
        private SubscriptionToken deviceFirmwareMessageToken;
        private SubscriptionToken deviceSoundFileMessageToken;

        #endregion Fields

        #region Constructors

        public FirmwareUpdateViewModel(IProduct product,
                                   IDeviceFirmwareService deviceFirmwareService,
                                   IDeviceSoundFileService soundDevice,
                                   ILocalizer localizer,
                                   IMessengerHub messengerHub,
                                   IUserDialogs userDialogs,
                                   Microsoft.Extensions.Logging.ILogger logger,
                                   IApp app)
        {
            this.product = product;
            this.deviceFirmwareService = deviceFirmwareService;
            this.soundDevice = soundDevice;
            this.localizer = localizer;
            this.messengerHub = messengerHub;
            this.userDialogs = userDialogs;
            this.logger = logger;
            this.app = app;
        }

        #endregion Constructors

        #region Properties

        public string InfoDescription
        {
            get => infoDescription;
            set => SetProperty(ref infoDescription, value);
        }

        public string BtnUpdateFirmware
        {
            get => btnUpdateFirmware;
            set => SetProperty(ref btnUpdateFirmware, value);
        }

        public string BtnDownloadSoundFiles
        {
            get => btnDownloadSoundFiles;
            set => SetProperty(ref btnDownloadSoundFiles, value);
        }

        #endregion Properties

        #region ViewModel

        /// <summary>
        /// async void: the handlers are attached before the await, so service events can arrive
        /// before the info text and buttons are set.
        /// </summary>
        protected override async void OnPrepare()
        {
            deviceFirmwareService.DeviceUSBFWUEvent += Device_DeviceFWUEvent;

            soundDevice.DeviceSoundFileProgress += SoundDevice_DeviceSoundFileProgress;
            soundDevice.DeviceSoundFileComplete += SoundDevice_DeviceSoundFileComplete;
            soundDevice.DeviceSoundFileFailed += SoundDevice_DeviceSoundFileFailed;

            var deviceInfo = await deviceFirmwareService.GetDeviceInfoUSB();
            InfoDescription = GetUpdateFirmwareDescription(deviceInfo);

            // These copies feed the DeviceInfo that both buttons pass to EnterProductScope.
            product.DeviceInfo.BlModel = deviceInfo.BlModel;
            product.DeviceInfo.BLType = deviceInfo.BlType;

            BtnUpdateFirmware = localizer["FIRMWARE_UPDATE_BUTTON"];
            BtnDownloadSoundFiles = localizer["USB_SOUND_FILES_BUTTON"];
        }

        /// <summary>
        /// Events with a status other than the three below are ignored.
        /// </summary>
        private async void Device_DeviceFWUEvent(object sender, USBFWUArgs e)
        {
            switch (e.Status)
            {
                case USBFWUArgs.StatusType.Failed:
                    // The progress dialog is closed first, and the alert follows half a second
                    // later.
                    progressDialog?.Dispose();
                    await Task.Delay(500);
                    // The device's own message is used when present; otherwise the localized
                    // fallback text.
                    await userDialogs.AlertAsync(e.Message ?? localizer["FAILED_TO_INSTALL_FIRMWARE_MESSAGE"], localizer["ERROR"], localizer["OK"]);
                    break;

                case USBFWUArgs.StatusType.Success:
                    // Reads the service's stored USBInfo rather than querying the device again,
                    // unlike the UpdateDeviceInfo case.
                    var deviceInfo = deviceFirmwareService.USBInfo;
                    InfoDescription = GetUpdateFirmwareDescription(deviceInfo);

                    product.DeviceInfo.BlModel = deviceInfo.BlModel;
                    product.DeviceInfo.BLType = deviceInfo.BlType;

                    progressDialog?.Dispose();
                    await Task.Delay(500);
                    await userDialogs.AlertAsync(localizer["FIRMWARE_UPDATE_SUCCESS_MESSAGE"], localizer["FIRMWARE_UPDATE_SUCCESS_TITLE"], localizer["OK"]);
                    break;

                case USBFWUArgs.StatusType.UpdateDeviceInfo:
                    // Queries the device again and refreshes only the text; the bootloader fields
                    // in product.DeviceInfo are left unchanged.
                    deviceInfo = await deviceFirmwareService.GetDeviceInfoUSB();
                    InfoDescription = GetUpdateFirmwareDescription(deviceInfo);
                    break;
            }
        }

        /// <summary>
        /// Shows the service's message as given, with no localized fallback.
        /// </summary>
        private async void SoundDevice_DeviceSoundFileFailed(object sender, string errorMessage)
        {
            progressDialog?.Dispose();

            await userDialogs.AlertAsync(errorMessage, localizer["ERROR"], localizer["OK"]);
        }

        private async void SoundDevice_DeviceSoundFileComplete(object sender, EventArgs e)
        {
            progressDialog?.Dispose();

            await userDialogs.AlertAsync(localizer["SOUND_FILE_UPDATE_SUCCESS_MESSAGE"], localizer["SOUND_FILE_UPDATE_SUCCESS_TITLE"], localizer["OK"]);
        }

        /// <summary>
        /// The fraction is scaled to a percentage, so 0.42 becomes 42; reports are dropped when no
        /// dialog exists.
        /// </summary>
        private void SoundDevice_DeviceSoundFileProgress(object sender, double e)
        {
            if (progressDialog != null)
            {
                progressDialog.PercentComplete = Convert.ToInt32(e * 100);
            }
        }

        /// <summary>
        /// Builds five lines joined by the platform newline: version arrays are joined with dots,
        /// so a software version of 1, 2 and 3 shows as 1.2.3, while a null array or a null product
        /// name shows as a double dash.
        /// </summary>
        private string GetUpdateFirmwareDescription(USBInfo usbInfo)
        {
            var swVersion = usbInfo.SwVersion != null ? string.Join(".", usbInfo.SwVersion) : "--";
            var blVersion = usbInfo.BlVersion != null ? string.Join(".", usbInfo.BlVersion) : "--";

            var infoList = new List<string>()
            {
                localizer["FIMRWARE_INFO_CONNECTED_TO"] + ": " + (product.DeviceInfo.ProductInfo.Name ?? "--"),
                localizer["FIRMWARE_INFO_SOFTWARE_VERSION"] + ": " + swVersion,
                $"{localizer["FIMRWARE_INFO_HARDWARE_VERSION"]}: {usbInfo.HwVersion}",
                $"{localizer["FIMRWARE_INFO_BOOTLOADER_TYPE"]}: {usbInfo.BlType}",
                localizer["FIRMWARE_INFO_BOOTLOADER_VERSION"] + ": " + blVersion
            };

            return string.Join(Environment.NewLine, infoList);
        }

        #endregion ViewModel

        #region Commands

        public void FirmwareUpdateButtonClicked()
        {
            // DeviceInfo carries the bootloader model and type that were copied from the USB info.
            app.EnterProductScope(new DeviceInfo(product.DeviceInfo.ProductInfo, product.DeviceInfo.BlModel, product.DeviceInfo.BLType), typeof(USBCom));

            // Dropping the previous subscription keeps repeated clicks from installing the same
            // file more than once.
            deviceFirmwareMessageToken?.Dispose();
            deviceFirmwareMessageToken = messengerHub.Subscribe<DeviceFirmwareMessage>((sender, message) =>
            {
                OnFirmwareUpdatePicked(message.FilePath);
            });

            // The picker is configured with the product's firmware name and answers through
            // DeviceFirmwareMessage.
            messengerHub.PublishAsync(this, new Messages.PushViewModelMessage(typeof(DeviceFirmwareViewModel),
                PushSettings.None,
                DeviceFirmwareViewModel.Config.Create(
                    true,
                    product.DeviceInfo.ProductInfo.DeviceFirmwareName)));
        }

        public void PushSoundFileButtonClicked()
        {
            app.EnterProductScope(new DeviceInfo(product.DeviceInfo.ProductInfo, product.DeviceInfo.BlModel, product.DeviceInfo.BLType), typeof(USBCom));

            deviceSoundFileMessageToken?.Dispose();
            deviceSoundFileMessageToken = messengerHub.Subscribe<DeviceSoundFileMessage>((sender, message) =>
            {
                OnSoundFilePicked(message);
            });

            // The sound file picker is configured with the product name and answers through
            // DeviceSoundFileMessage.
            messengerHub.PublishAsync(this, new Messages.PushViewModelMessage(typeof(DeviceSoundFileViewModel),
                PushSettings.None,
                DeviceSoundFileViewModel.Config.Create(
                    true,
                    product.DeviceInfo.ProductInfo.Name)));
        }

        #endregion Commands

        #region Helpers

        #region Firmware

        /// <summary>
        /// InstallFirmware returns at its first await, so the subscription is released right away
        /// and only the first picked file is used.
        /// </summary>
        private void OnFirmwareUpdatePicked(string filePath)
        {
            InstallFirmware(filePath);
            deviceFirmwareMessageToken?.Dispose();
        }

        /// <summary>
        /// Success or failure of the load itself is reported later through DeviceUSBFWUEvent; only
        /// exceptions thrown here are logged.
        /// </summary>
        private async void InstallFirmware(string filePath)
        {
            try
            {
                // A 750 ms pause before the load starts.
                await Task.Delay(750);
                deviceFirmwareService.LoadBinaryUSB(filePath);
            }
            catch (Exception e)
            {
                logger.LogError(e);
                progressDialog?.Dispose();
            }
        }

        #endregion Firmware

        #region SoundFiles

        /// <summary>
        /// PushSoundFile returns at its first await, so the subscription is released right away and
        /// only the first picked file is pushed.
        /// </summary>
        private void OnSoundFilePicked(DeviceSoundFileMessage message)
        {
            PushSoundFile(message);
            deviceSoundFileMessageToken?.Dispose();
        }

        /// <summary>
        /// The whole file is read into memory and handed to the service; progress and the result
        /// come back through the three sound file events.
        /// </summary>
        private async void PushSoundFile(DeviceSoundFileMessage message)
        {
            try
            {
                await Task.Delay(500);

                // The dialog is created before the file is read, so a read failure closes it again
                // in the catch.
                progressDialog = userDialogs.Progress(localizer["SOUND_FILE_PUSH_DEVICE_TOOLBAR_TITLE"]);

                var file = File.ReadAllBytes(message.FilePath);
                // The picked position is cast to short, and the product id is sent with the file.
                soundDevice.PushSoundFile(file, (short)message.SelectedPosition, product.DeviceInfo.ProductInfo.Id);
            }
            catch (Exception)
            {
                progressDialog?.Dispose();
            }
        }

        #endregion SoundFiles

        #region Dispose

        /// <summary>
        /// The device service handlers are detached and the message subscriptions are released here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            deviceFirmwareService.DeviceUSBFWUEvent -= Device_DeviceFWUEvent;

            soundDevice.DeviceSoundFileProgress -= SoundDevice_DeviceSoundFileProgress;
            soundDevice.DeviceSoundFileComplete -= SoundDevice_DeviceSoundFileComplete;
            soundDevice.DeviceSoundFileFailed -= SoundDevice_DeviceSoundFileFailed;

            // Both tokens can still be null when their button was never clicked.
            deviceFirmwareMessageToken?.Dispose();
            deviceSoundFileMessageToken?.Dispose();
        }

        #endregion Dispose

        #endregion Helpers
    }
}
