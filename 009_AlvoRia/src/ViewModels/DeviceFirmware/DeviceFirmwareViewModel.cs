/*
 * Works in stages tied to the view model's life. OnConfigure stores the Config, OnPrepare fills
 * Items from the firmware API under a loading dialog, and each item's click runs the download and
 * the update. The downloaded bytes are saved in a per-product folder, and that file path is what
 * the USB message or the BLE loader receives. One CancellationTokenSource is created in the
 * constructor and cancelled on Dispose. It governs only the BLE stage, so leaving the screen stops
 * its connect, wait and load steps.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using ValviMex.Localization;
using ValviMex.Logging.AppCenter;
using ValviMex.MessengerHub;
using AlvoRia.ComInterfaces;
using AlvoRia.Messages;
using AlvoRia.Models.Products;
using AlvoRia.Services.DeviceFirmware;
using AlvoRia.Services.DeviceFirmware.Api;
using AlvoRia.Services.DeviceFirmware.USBDevice;
using AlvoRia.Services.IO;
using AlvoRia.Services.Navigation;

namespace AlvoRia.ViewModels.DeviceFirmware
{
    /// <summary>
    /// Lists the firmware files the server has for the product and downloads the one the user
    /// picks. With ForceDeviceDownloader the file is written into the device over BLE here (a unit
    /// running its application is told to restart in its bootloader first, and a unit that is not
    /// connected is connected); otherwise its path is published as a DeviceFirmwareMessage for the
    /// USB update. After a BLE update the user is taken back to the scan list, which scans anew.
    /// </summary>
    [ViewModelPresentation(PrimaryTextKey = "DEVICE_FIRMWARE", SubTextKey = "DEVICE_FIRMWARE_DESCRIPTION", Image = "ic_autorenew_blue")]
    public class DeviceFirmwareViewModel : ViewModel<DeviceFirmwareViewModel.Config>
    {
        public class Config : SerializableArg
        {
            /// <summary>
            /// Whether a failure to get the firmware list is shown as a dialog rather than a
            /// toast.
            /// </summary>
            public bool ShowDialogVersionCheckFail { get; set; }

            /// <summary>
            /// The product's firmware name, under which the server lists its files.
            /// </summary>
            public string PathOrUrl { get; set; }

            /// <summary>
            /// True selects writing the firmware over BLE on this screen; false publishes the saved
            /// file's path.
            /// </summary>
            public bool ForceDeviceDownloader { get; set; }
            /// <summary>
            /// When true, the restart into the bootloader is skipped and the unit is only connected
            /// if its link is down.
            /// </summary>
            public bool IsInBootloader { get; set; }

            public static Config Create(bool showDialogVersionCheckFail, string pathOrUrl, bool forceDeviceDownloader = false, bool isInBootloader = false)
            {
                return new Config
                {
                    ShowDialogVersionCheckFail = showDialogVersionCheckFail,
                    PathOrUrl = pathOrUrl,
                    ForceDeviceDownloader = forceDeviceDownloader,
                    IsInBootloader = isInBootloader
                };
            }
        }

        private readonly IDeviceFirmwareApi deviceFirmwareApi;
        private readonly IDeviceFirmwareService deviceFirmwareService;
        private readonly IFileSystemService fileSystemService;
        private readonly IProduct product;
        private readonly ILocalizer localizer;
        private readonly IMessengerHub messengerHub;
        private readonly IUserDialogs userDialogs;
        private readonly ILogger logger;
        private readonly IComIf comIf;
        private readonly IAdapter adapter;
        private readonly FirmwareConfig firmwareConfig;
        private readonly INavigationManagerHelper navigationManagerHelper;
        /// <summary>
        /// Only the BLE stage uses its token; the list request and the download do not.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// Set in OnConfigure, which has to run before OnPrepare and any click read it.
        /// </summary>
        private Config config;

        public ObservableCollection<object> Items { get; } = new ObservableCollection<object>();

        public DeviceFirmwareViewModel(IDeviceFirmwareApi deviceFirmwareApi,
                                       IDeviceFirmwareService deviceFirmwareService,
                                       IFileSystemService fileSystemService,
                                       IProduct product,
                                       ILocalizer localizer,
                                       IMessengerHub messengerHub,
                                       IUserDialogs userDialogs,
                                       ILogger logger,
                                       IComIf comIf,
                                       IAdapter adapter,
                                       FirmwareConfig firmwareConfig,
                                       INavigationManagerHelper navigationManagerHelper)
        {
            this.deviceFirmwareApi = deviceFirmwareApi;
            this.deviceFirmwareService = deviceFirmwareService;
            this.fileSystemService = fileSystemService;
            this.product = product;
            this.localizer = localizer;
            this.messengerHub = messengerHub;
            this.userDialogs = userDialogs;
            this.logger = logger;
            this.comIf = comIf;
            this.adapter = adapter;
            this.firmwareConfig = firmwareConfig;
            this.navigationManagerHelper = navigationManagerHelper;
            cancellationTokenSource = new CancellationTokenSource();
        }

        protected override void OnConfigure(Config config)
        {
            this.config = config;
        }

        protected override async void OnPrepare()
        {
            Title = localizer["DEVICE_FIRMWARE"];
            try
            {
                // The loading dialog closes when the using block ends, on success or exception.
                using (userDialogs.Loading(localizer["LOADING"]))
                {
                    // The device's BLType is sent along with the product name, so the offered list
                    // depends on the connected unit.
                    var firmwareItems = await deviceFirmwareApi.GetDeviceFirmware(config.PathOrUrl, product.DeviceInfo.BLType);
                    foreach (var firmwareItem in firmwareItems)
                    {
                        // Every row shares one click handler, which receives the clicked row.
                        Items.Add(new DeviceFirmwareItemViewModel(firmwareItem) { OnItemClicked = OnFirmwareClicked });
                    }
                }
            }
            catch (Exception e)
            {
                logger.LogError(e);
                if (config.ShowDialogVersionCheckFail)
                {
                    await userDialogs.AlertAsync(localizer["DEVICE_FIRMWARE_LIST_FAILED"], localizer["ERROR"], localizer["OK"]);
                }
                else
                {
                    userDialogs.Toast(localizer["DEVICE_FIRMWARE_LIST_FAILED"]);
                }
            }
        }

        private async void OnFirmwareClicked(DeviceFirmwareItemViewModel item)
        {
            // Declining the confirmation leaves everything untouched.
            if (!await userDialogs.ConfirmAsync(item.Name, localizer["FIRMWARE_UPDATE_BUTTON"], localizer["OK"], localizer["CANCEL"]))
            {
                return;
            }

            string filePath;
            try
            {
                byte[] firmware;
                using (var progressDialog = userDialogs.Progress(localizer["DOWNLOADING"]))
                {
                    firmware = await deviceFirmwareApi.DownloadDeviceFirmware(item.Firmware.DownloadUrl, percent => progressDialog.PercentComplete = percent);
                }

                // A null download counts as a failure and gets the same alert as a thrown error.
                if (firmware == null)
                {
                    throw new IOException(item.Firmware.DownloadUrl);
                }

                string folderPath = fileSystemService.GetDeviceFirmwareFolderPath(config.PathOrUrl);
                // Creates the folder when it is absent; a file of the same name already there is
                // overwritten by the write below.
                Directory.CreateDirectory(folderPath);
                // The file is named after the list entry's Name, so that name has to be usable as
                // a file name.
                filePath = Path.Combine(folderPath, item.Name);
                await File.WriteAllBytesAsync(filePath, firmware);
            }
            catch (Exception e)
            {
                logger.LogError(e);
                await userDialogs.AlertAsync(localizer["DEVICE_FIRMWARE_DOWNLOAD_FAILED"], localizer["ERROR"], localizer["OK"]);
                return;
            }

            if (!config.ForceDeviceDownloader)
            {
                // The USB update screen waits for this message and installs the file.
                messengerHub.PublishAsync(this, new DeviceFirmwareMessage { FilePath = filePath });
                // The screen closes right after publishing; the saved path is its only result.
                messengerHub.PublishAsync(this, new PopViewModelMessage());
                return;
            }

            try
            {
                var token = cancellationTokenSource.Token;
                var leDevice = product.DeviceInfo.LeDevice;
                if (!config.IsInBootloader)
                {
                    if (leDevice.State != DeviceState.Connected)
                    {
                        await ConnectLeDevice(token);
                        // Initialize is called only when this screen had to connect the unit
                        // itself.
                        comIf.Initialize();
                    }

                    // The unit restarts in its bootloader and drops the link (waited for up to
                    // 5 s); that is no disconnection to tell the user of.
                    comIf.HideDisconnectView = true;
                    // The command carries the product's BlModel as its single byte.
                    await comIf.SendReceive(firmwareConfig.CreateEnterBLEBootloaderCommand(new[] { (byte)product.DeviceInfo.BlModel }), token);
                    // Polls every 100 ms, at most 50 times, and stops as soon as the link is down.
                    // If the link is still up after that, the steps below go on with it.
                    for (int i = 0; i < 50 && leDevice.State == DeviceState.Connected; i++)
                    {
                        await Task.Delay(100, token);
                    }
                }

                // Reached after the restart and when the unit was already in its bootloader; the
                // loader needs a connected link.
                if (leDevice.State != DeviceState.Connected)
                {
                    await ConnectLeDevice(token);
                }

                await deviceFirmwareService.LoadBinaryBLE(filePath, token);
                await userDialogs.AlertAsync(localizer["FIRMWARE_UPDATE_SUCCESS_MESSAGE"], localizer["FIRMWARE_UPDATE_SUCCESS_TITLE"], localizer["OK"]);
                // The REFRESH_SCAN entry reaches the screen shown after the pop through the
                // navigation helper.
                navigationManagerHelper.NavigationData = new Dictionary<string, object> { { "REFRESH_SCAN", true } };
                // Pops back to RootViewModel rather than closing only this screen.
                messengerHub.PublishAsync(this, new PopViewModelMessage(typeof(RootViewModel)));
            }
            catch (OperationCanceledException) when (cancellationTokenSource.IsCancellationRequested)
            {
                // The screen was left.
            }
            catch (Exception e)
            {
                logger.LogError(e);
                // Unlike a download failure, the exception's own message is shown here.
                await userDialogs.AlertAsync(e.Message, localizer["ERROR"], localizer["OK"]);
            }
        }

        /// <summary>
        /// Connects the unit's LE device and fills its characteristics, as BleConnectionTaskHandler
        /// does.
        /// </summary>
        private async Task ConnectLeDevice(CancellationToken token)
        {
            var deviceInfo = product.DeviceInfo;
            // Connecting and finding the service take the token; the characteristic lookups and
            // update calls below do not.
            await adapter.ConnectToDeviceAsync(deviceInfo.LeDevice, ConnectParameters.None, token);
            // The service and both characteristics are found by the UUID strings in the device's
            // BleService; Guid.Parse throws on a malformed one.
            var service = await deviceInfo.LeDevice.GetServiceAsync(Guid.Parse(deviceInfo.BleService.Service.UUID), token);
            deviceInfo.TxCharacteristic = await service.GetCharacteristicAsync(Guid.Parse(deviceInfo.BleService.Tx.UUID));
            deviceInfo.RxCharacteristic = await service.GetCharacteristicAsync(Guid.Parse(deviceInfo.BleService.Rx.UUID));
            // Enables notifications on Rx and starts them, so data from the unit arrives through
            // that characteristic's updates.
            await deviceInfo.RxCharacteristic.EnableUpdatesAsync();
            await deviceInfo.RxCharacteristic.StartUpdatesAsync();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Stops a running BLE stage; the OperationCanceledException it then throws is caught
            // by the filtered catch rather than alerted.
            cancellationTokenSource.Cancel();
            cancellationTokenSource.Dispose();
        }
    }
}
