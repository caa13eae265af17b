/*
 * Runs device firmware updates over two transports: USB through the injected IUSBCom, and BLE
 * through an IBootloaderCom resolved from the container on each call. On the USB path,
 * LoadBinaryUSB checks the file against the bootloader data last read into USBInfo and loads the
 * image into blParams. If the device is already in its bootloader it runs erase, blank check,
 * program and reboot at once; otherwise it sends an enter-bootloader command, and OnUSBDeviceEvent
 * resumes the update when the device reconnects. Two flags, isUpdatingUSB and isUpdateCompleteUSB,
 * together with the shared progress dialog and cancellation token, carry that state between the
 * calls and events. The BLE path, LoadBinaryBLE, runs its whole sequence inside one awaited call
 * and reports failure by throwing rather than through DeviceUSBFWUEvent.
 */
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ValviMex.Localization;
using ValviMex.Logging.AppCenter;
using AlvoRia.ComInterfaces;
using AlvoRia.Models.DeviceFirmware;
using AlvoRia.Models.Products;
using AlvoRia.Services.App;
using AlvoRia.Services.BLE.Bootloader;
using AlvoRia.Services.USB;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace AlvoRia.Services.DeviceFirmware.USBDevice
{
    /// <summary>
    /// Used to make changes to device firmware.<br/>
    /// Handles both USB and BLE (via BootLoaderCom)
    /// </summary>
    [DependencyRegistration(typeof(IDeviceFirmwareService), DependencyRegistrationMethod.Singleton)]
    public class DeviceFirmwareService : IDeviceFirmwareService
    {
        private ILogger logger;
        private IUSBCom usbCom;
        private IProduct product;
        private ILocalizer localizer;
        private IApp app;
        private IUserDialogs userDialogs;
        /// <summary>
        /// The one dialog shown at a time. Each step disposes the previous dialog before opening
        /// its own, and every failure path disposes it, so only the latest one stays on screen.
        /// </summary>
        private IProgressDialog firmwareProgressDialog;

        /// <summary>
        /// Keeps track of new firmware and Bootloader Data
        /// </summary>
        private BootLoaderData blParams;

        /// <summary>
        /// Replaced by a fresh container resolve at the start of LoadBinaryUSB, GetDeviceInfoUSB,
        /// LoadBinaryBLE and each USB Connected event, so the constructor-injected instance is only
        /// used until the first of those calls.
        /// </summary>
        private FirmwareConfig firmwareConfig;
        /// <summary>
        /// The source whose token is passed to every USB send. LoadBinaryUSB cancels and replaces
        /// it, so any USB operation still holding the previous token sees cancellation. The BLE
        /// path uses the caller's token instead.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        private CancellationToken cancellationToken;

        /// <summary>
        /// True: A firmware update is active. Should typically be in the Bootloader
        /// </summary>
        private bool isUpdatingUSB;

        /// <summary>
        /// True: Firmware update has been completed. USB reconnect indicates its restarted successfully.
        /// </summary>
        private bool isUpdateCompleteUSB;

        /// <summary>
        /// Invokes when USB device has an event. Could be Connect, Disconnect, Success or Error
        /// </summary>
        public event EventHandler<USBFWUArgs> DeviceUSBFWUEvent;

        /// <summary>
        /// Current USB Device Info
        /// </summary>
        public USBInfo USBInfo { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="firmwareConfig">Custom config per Platform</param>
        public DeviceFirmwareService(
            ILogger logger,
            IUSBCom usbCom,
            ILocalizer localizer,
            IProduct product,
            IApp app,
            IUserDialogs userDialogs,
            FirmwareConfig firmwareConfig)
        {
            // A token exists from construction, so device-info queries can run before any update
            // has started.
            cancellationTokenSource = new CancellationTokenSource();
            cancellationToken = cancellationTokenSource.Token;
            this.logger = logger;
            this.usbCom = usbCom;
            this.localizer = localizer;
            this.product = product;
            this.userDialogs = userDialogs;
            this.firmwareConfig = firmwareConfig;
            this.app = app;
            // USBInfo must exist before the synthetic Connected event below, because
            // OnUSBDeviceEvent writes USBInfo.ProductId.
            ResetDeviceInfo();
            // Subscribing before raising the manual event means real connect and disconnect events
            // are handled from here on. At construction both flags are false, so the synthetic
            // event only records usbCom.ProductId.
            this.usbCom.USBDeviceEvent += OnUSBDeviceEvent;

            //Trigger a connection event so we can detect an existing connection
            OnUSBDeviceEvent(this, new USBFWUArgs(USBFWUArgs.StatusType.Connected, usbCom.ProductId));
        }

        /// <summary>
        /// Prepares process of updating firmware over USB
        /// </summary>
        /// <param name="filePath"></param>
        public async void LoadBinaryUSB(string filePath)
        {
            // Because this method is async void, the caller cannot await it or catch its
            // exceptions. Every outcome arrives through DeviceUSBFWUEvent, either as Failed from
            // the catch below or as Success or Failed raised later by the event handler and the
            // update steps.
            firmwareConfig = app.IocManager.Resolve<FirmwareConfig>();
            // Both flags are set before any await. When the device later reappears in bootloader
            // mode, OnUSBDeviceEvent sees isUpdatingUSB and resumes the update.
            isUpdatingUSB = true;
            isUpdateCompleteUSB = false;
            // Cancelling before disposing stops any earlier update that is still awaiting on the
            // old token. The new source then serves this run.
            cancellationTokenSource?.Cancel();
            cancellationTokenSource?.Dispose();
            cancellationTokenSource = new CancellationTokenSource();
            cancellationToken = cancellationTokenSource.Token;

            try
            {
                //Set the bootloader params
                blParams = new BootLoaderData
                {
                    BlobType = BootLoaderData.FileType.None
                };
                string message = string.Empty;

                // Path.GetExtension keeps the leading dot, and the comparisons are case-sensitive
                // ordinal, so a file named "fw.BIN" falls to the unsupported branch.
                string extension = Path.GetExtension(filePath);
                if (extension == ".bin")
                {
                    // The .bin and .slcf branches read the same Bin sector, address and size
                    // values from the config; only BlobType differs. AppSize holds the configured
                    // maximum until it is replaced by the real image length below.
                    blParams.BlobType = BootLoaderData.FileType.Bin;
                    blParams.SectorStart = firmwareConfig.SectorStartBin;
                    blParams.SectorEnd = firmwareConfig.SectorEndBin;
                    blParams.AddressStart = firmwareConfig.AddressStartBin;
                    blParams.AddressCurrent = blParams.AddressStart;
                    blParams.BytesWritten = 0;
                    blParams.AppSize = firmwareConfig.AppSizeBin;
                }
                else if (extension == ".slcf")
                {
                    blParams.BlobType = BootLoaderData.FileType.Slcf;
                    blParams.SectorStart = firmwareConfig.SectorStartBin;
                    blParams.SectorEnd = firmwareConfig.SectorEndBin;
                    blParams.AddressStart = firmwareConfig.AddressStartBin;
                    blParams.AddressCurrent = blParams.AddressStart;
                    blParams.BytesWritten = 0;
                    blParams.AppSize = firmwareConfig.AppSizeBin;
                }
                else
                {
                    // Clearing blParams before throwing means a later step never works from
                    // half-set parameters.
                    blParams = null;
                    message = localizer["FIRMWARE_FAILED_INVALID_FILE_EXTENSION"] + ": " + extension;
                    throw new NotSupportedException(message);
                }

                //Is a Bootloader requested and Application-In USB.
                if (((blParams.BlobType == BootLoaderData.FileType.Bin || blParams.BlobType == BootLoaderData.FileType.Slcf)
                        && (USBInfo.BlType != 2 && USBInfo.BlType != 3) && !usbCom.IsInBootloader)
                    ||
                    blParams.BlobType == BootLoaderData.FileType.None)
                {
                    // Reached when the device runs its application (not the bootloader) and its
                    // last reported BlType is neither 2 nor 3. For example, BlType 1 in
                    // application mode is rejected, while BlType 1 already in the bootloader
                    // passes.
                    message = localizer["FIRMWARE_FAILED_MISMATCH_BL_TYPE"];
                    logger.LogError(message);
                    throw new ArgumentException(message);
                }

                // ReadFirmwareFile switches on blParams.BlobType, so blParams must be assigned
                // first. The model, type and product id come from the last GetDeviceInfoUSB run.
                List<byte> firmware = await ReadFirmwareFile(filePath, USBInfo.BlModel, USBInfo.BlType, USBInfo.ProductId);
                // Checked against the configured maximum. For example, with AppSizeBin 1000, a
                // decoded image of 1001 bytes is rejected.
                if (firmware.Count > blParams.AppSize)
                {
                    message = $"{localizer["FIRMWARE_FAILED_FILE_TO_LARGE"]}: {firmware.Count} > {blParams.AppSize}";
                    throw new ArgumentException(message);
                }

                blParams.Firmware = firmware.ToArray();
                // From here AppSize is the real image length, and CalculateSegmentSize uses it to
                // size the final short segment.
                blParams.AppSize = firmware.Count;

                // Both branches log the same text. Only the next step differs: program now, or
                // restart into the bootloader and wait for the reconnect.
                if (usbCom.IsInBootloader)
                {
                    logger.LogDebug($"Updating USB firmware. Size: {firmware.Count} Type: {blParams.BlobType}...");
                    await UpdateFirmwareUSB();
                }
                else
                {
                    logger.LogDebug($"Updating USB firmware. Size: {firmware.Count} Type: {blParams.BlobType}...");
                    // This only sends the restart command. The update continues in
                    // OnUSBDeviceEvent when the device reconnects in bootloader mode while
                    // isUpdatingUSB is still true.
                    await EnterBootLoaderUSB();
                }
            }
            catch (Exception e)
            {
                // Clearing both flags keeps a later reconnect from resuming or completing an
                // update that has already failed.
                isUpdatingUSB = false;
                isUpdateCompleteUSB = false;
                logger.LogError(e);
                firmwareProgressDialog?.Dispose();
                OnDeviceUSBFWUEvent(USBFWUArgs.StatusType.Failed, e.Message);
            }
        }

        /// <summary>
        /// Parse firmware .bin or.slcf file
        /// </summary>
        /// <param name="filePath">Path</param>
        /// <param name="blModel">Bootloader model</param>
        /// <param name="blType">Bootloader type</param>
        /// <param name="productID">Product id</param>
        private async Task<List<byte>> ReadFirmwareFile(string filePath, USBInfo.BLModel blModel, int blType, int productID)
        {
            // Chooses the format from blParams.BlobType, not from the path. The blType gate
            // accepts .bin for types up to 2 and .slcf for types 2 and up, so type 2 accepts both.
            // A BlobType outside both cases returns an empty list.
            List<byte> firmware = new List<byte>();
            byte[] firmwareArray;

            switch (blParams.BlobType)
            {
                case BootLoaderData.FileType.Bin:
                    //Binary files only supported on older versions
                    if (blType <= 2)
                    {
                        // A .bin image is taken byte for byte from the file, with no product or
                        // model check.
                        firmware.AddRange(await File.ReadAllBytesAsync(filePath));
                    }
                    else
                    {
                        string message = localizer["FIRMWARE_FAILED_WRONG_BL_TYPE_SLCF"];
                        logger.LogError(message);
                        throw new ArgumentException(message);
                    }

                    break;

                case BootLoaderData.FileType.Slcf:
                    //Secured File supported only in newer bootloaders
                    if (blType >= 2)
                    {
                        string json_string = await File.ReadAllTextAsync(filePath);
                        if (json_string != null)
                        {
                            // The slcf file is JSON. Its ProductId must equal the productID
                            // argument before any model entry is considered.
                            DeviceFirmwareSlcfFileModel data = JsonConvert.DeserializeObject<DeviceFirmwareSlcfFileModel>(json_string);
                            if (data.ProductId == productID)
                            {
                                // Takes only the first entry whose Model equals the integer value
                                // of blModel; later entries with the same model are ignored.
                                foreach (SlcfBinaryModel model in data.Models)
                                {
                                    if (model.Model == (int)blModel)
                                    {
                                        firmwareArray = GetByteArrayFromHexString(model.HexBinary);
                                        firmware.AddRange(firmwareArray);
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                string message = localizer["FIRMWARE_FAILED_WRONG_PRODUCT_ID_SLCF"];
                                logger.LogError(message);
                                throw new ArgumentException(message);
                            }

                            // An empty result means no entry matched the model, or the matching
                            // entry decoded to no bytes. Both are rejected here.
                            if (firmware.Count == 0)
                            {
                                string message = localizer["FIRMWARE_FAILED_WRONG_BLMODEL_SLCF"];
                                logger.LogError(message);
                                throw new ArgumentException(message);
                            }
                        }
                    }
                    else
                    {
                        string message = localizer["FIRMWARE_FAILED_WRONG_BL_TYPE_BIN"];
                        logger.LogError(message);
                        throw new ArgumentException(message);
                    }
                    break;
            }
            return firmware;
        }

        /// <summary>
        /// Converts a hex string to byte array
        /// </summary>
        private byte[] GetByteArrayFromHexString(string hexString)
        {
            // Parses each pair of characters as one base-16 byte. Integer division drops a
            // trailing odd character: "0A1" gives one byte, 0x0A. A non-hex pair makes
            // Convert.ToByte throw FormatException.
            return Enumerable.Range(0, hexString.Length / 2)
                             .Select(x => Convert.ToByte(hexString.Substring(x * 2, 2), 16))
                             .ToArray();
        }

        /// <summary>
        /// Sends a request to enter the bootloader
        /// </summary>
        private async Task EnterBootLoaderUSB()
        {
            logger.LogDebug("Entering bootloader...");
            // The dialog opens before the checks below. If a check throws, the dialog is closed by
            // the catch in LoadBinaryUSB.
            firmwareProgressDialog = userDialogs.Loading(localizer["FIRMWARE_ENTERING_BOOTLOADER"]);
            // Rejects a product id of -1, the value this class treats as invalid here and in
            // GetDeviceInfoUSB.
            if (USBInfo.ProductId == -1)
            {
                logger.LogError("Invalid product id");
                throw new ArgumentException(localizer["FIRMWARE_FAILED_INVALID_PRODUCT_ID"]);
            }
            // The allowed bootloader range is inclusive at both ends and taken from the platform
            // config.
            if (USBInfo.BlType < firmwareConfig.BootLoaderTypeMin || USBInfo.BlType > firmwareConfig.BootLoaderTypeMax)
            {
                logger.LogError($"Invalid BootLoader Type: {USBInfo.BlType}");
                throw new InvalidOperationException($"{localizer["FIRMWARE_FAILED_INVALID_BOOTLOADER_TYPE"]}: {USBInfo.BlType}");
            }

            try
            {
                //Send command to restart into bootloader
                logger.LogDebug("Waiting for new USB connection...");
                // Types 3 and up use the P2 command, whose payload is the single BlModel byte.
                // Older types pass their type number to the older command builder. The return
                // keeps the older command from also being sent.
                if (USBInfo.BlType >= 3)
                {
                    byte[] data = new byte[] { (byte)USBInfo.BlModel };
                    // Send is used rather than SendReceive: the device is expected to drop the USB
                    // connection and reconnect, so no reply is awaited.
                    await usbCom.Send(firmwareConfig.CreateEnterBootloaderP2Command(data), cancellationToken);
                    return;
                }
                await usbCom.Send(firmwareConfig.CreateEnterBootloaderCommand(USBInfo.BlType), cancellationToken);
            }
            catch (Exception e)
            {
                logger.LogError(e);
                // The original exception is only logged. Its replacement's localized message
                // becomes the Failed event text through LoadBinaryUSB's catch.
                throw new Exception(localizer["FIRMWARE_BOOTLOADER_CMD_FAILED"]);
            }
        }

        /// <summary>
        /// Triggers firmware flash update event
        /// </summary>
        private void OnDeviceUSBFWUEvent(USBFWUArgs.StatusType status, string message = null)
        {
            USBFWUArgs args = new USBFWUArgs(status, message);
            // Subscribers run on the calling thread. During UpdateFirmwareUSB that is a
            // thread-pool thread, because the steps run inside Task.Run.
            DeviceUSBFWUEvent?.Invoke(this, args);
        }

        /// <summary>
        /// Handles detecting USB connect and disconnect events
        /// </summary>
        private async void OnUSBDeviceEvent(object sender, USBFWUArgs args)
        {
            // This handler is async void and serves as the USB event callback. UpdateFirmwareUSB
            // and GetDeviceInfoUSB catch their own exceptions, so nothing escapes through here
            // from those calls.
            logger.LogDebug($"Device {args.Status}");
            if (args.Status == USBFWUArgs.StatusType.Connected)
            {
                firmwareConfig = app.IocManager.Resolve<FirmwareConfig>();
                // The product id comes from the connection event, and GetDeviceInfoUSB relies on
                // it because it does not query the id itself.
                USBInfo.ProductId = args.ProductId;
                if (isUpdatingUSB && usbCom.IsInBootloader)
                {
                    // The flag is cleared before awaiting, so another Connected event during the
                    // long update does not start a second one.
                    isUpdatingUSB = false;
                    await UpdateFirmwareUSB();
                }
                else if (isUpdateCompleteUSB)
                {
                    // This branch runs on the reconnect after RebootDeviceUSB. USBInfo is re-read
                    // so it reflects the new firmware. GetDeviceInfoUSB reports its own errors as
                    // Failed and still returns, and Success is raised after it either way.
                    isUpdateCompleteUSB = false;
                    await GetDeviceInfoUSB();
                    firmwareProgressDialog?.Dispose();
                    OnDeviceUSBFWUEvent(USBFWUArgs.StatusType.Success);
                }
            }
            else if (args.Status == USBFWUArgs.StatusType.Disconnected)
            {
                // Disconnects are only passed on to subscribers. Statuses other than Connected and
                // Disconnected are ignored.
                OnDeviceUSBFWUEvent(USBFWUArgs.StatusType.Disconnected);
            }
        }

        /// <summary>
        /// Gets USB Device Information
        /// </summary>
        /// <returns>Returns a USBInfo object containing the collected information</returns>
        public async Task<USBInfo> GetDeviceInfoUSB()
        {
            try
            {
                firmwareConfig = app.IocManager.Resolve<FirmwareConfig>();
                // Clearing these fields means a query that fails part way leaves defaults rather
                // than values from an earlier device. ProductId is kept because it comes from the
                // connection event.
                USBInfo.BlType = 0;
                USBInfo.BlVersion = null;
                USBInfo.BlModel = USBInfo.BLModel.OldModel;
                USBInfo.HwVersion = 0;
                USBInfo.SwVersion = null;
                logger.LogDebug("Retrieving device info.");
                // Product info invalid, cancel fw update
                if (USBInfo.ProductId == -1)
                {
                    // Reported through the catch below as a Failed event rather than thrown to the
                    // caller.
                    logger.LogError("Invalid product id");
                    throw new ArgumentException(localizer["FIRMWARE_FAILED_INVALID_PRODUCT_ID"]);
                }
                //BootLoader
                if (usbCom.IsInBootloader)
                {
                    // In bootloader mode only the SL6 product is queried. Any other product
                    // returns with BlType 0 and OldModel, which makes LoadBinaryUSB's type check
                    // depend only on IsInBootloader.
                    if (USBInfo.ProductId == AlvoRia.Products.SL6.ID)
                    {
                        //Get BootLoader Info
                        SerialDataCommand blInfoP2 = await GetBootLoaderInfoP2();
                        // The P2 bootloader reply supplies type and version; the product-info
                        // reply supplies the model. Each response is read from the command object
                        // that SendReceive filled.
                        SetBootLoaderInfoP2(blInfoP2.Response.ReceivedUSBProtocolMessage.Data);

                        //Get Application Info
                        SerialDataCommand appInfo = await GetAppInfo();
                        SetAppInfo(appInfo.Response.ReceivedUSBProtocolMessage.Data);
                    }
                    // In bootloader mode the hardware and software queries are skipped.
                    return USBInfo;
                }
                // Hardware info
                SerialDataCommand hwInfo = await GetHwInfo();
                SetHwInfo(hwInfo.Response.ReceivedUSBProtocolMessage.Data);
                // When the basic reply reports the configured marker version, the extended query
                // runs. Its reply feeds SetHwInfo, which replaces HwVersion (GetHWVersion also
                // accepts the extended command's first byte), and SetHwExtendedInfo, which sets
                // BlModel.
                if (USBInfo.HwVersion == firmwareConfig.HWVersionExtendedResponse)
                {
                    //Get specific data from extended info
                    hwInfo = await GetHwExtendedInfo();
                    SetHwInfo(hwInfo.Response.ReceivedUSBProtocolMessage.Data);
                    SetHwExtendedInfo(hwInfo.Response.ReceivedUSBProtocolMessage.Data);
                }

                //Software info
                SerialDataCommand swInfo = await GetSwInfo();
                SetSwInfo(swInfo.Response.ReceivedUSBProtocolMessage.Data);

                //BootLoader Info
                SerialDataCommand blInfo = await GetBootLoaderInfo();
                // The bootloader query runs last and sets the BlType and BlVersion that
                // LoadBinaryUSB and EnterBootLoaderUSB check.
                SetBootLoaderInfo(blInfo.Response.ReceivedUSBProtocolMessage.Data);
            }
            catch (Exception e)
            {
                // This method never throws. Errors become a Failed event, and the partly filled
                // USBInfo is still returned below.
                logger.LogError(e);
                OnDeviceUSBFWUEvent(USBFWUArgs.StatusType.Failed, e.Message);
            }
            return USBInfo;
        }

        /// <summary>
        /// Reset to defaults
        /// </summary>
        private void ResetDeviceInfo()
        {
            // Replacing the instance drops every value learned from an earlier device, and
            // clearing blParams drops any loaded image.
            USBInfo = new USBInfo();
            blParams = null;
        }

        /// <summary>
        /// Prepare command to read Bootloader Version (Protocol 3+)
        /// </summary>
        private async Task<SerialDataCommand> GetBootLoaderInfoP2()
        {
            // Each Get method builds a fresh command. SendReceive fills cmd.Response, so the
            // returned command carries the device's reply to the matching Set method.
            SerialDataCommand cmd = firmwareConfig.CreateGetBootloaderInfoP2USBCommand();
            try
            {
                await usbCom.SendReceive(cmd, cancellationToken);
            }
            catch (Exception e)
            {
                logger.LogError(e);
                throw new Exception(localizer["FIRMWARE_FAILED_TO_GET_BOOTLOADER_INFO_P2"]);
            }

            return cmd;
        }

        /// <summary>
        /// Set Bl Type and Bl Version from bytes received (Protocol 3+)
        /// </summary>
        private void SetBootLoaderInfoP2(byte[] data)
        {
            try
            {
                // Layout of the P2 reply: byte 2 is the type, and bytes 3 and 4 are the version.
                // For example, 1 and 4 log as "1.4". A shorter or null reply leaves the reset
                // values.
                if (data != null && data.Length >= 5)
                {
                    USBInfo.BlType = data[2];
                    USBInfo.BlVersion = new byte[] { data[3], data[4] };
                    logger.LogInformation($"Bootloader Type: {USBInfo.BlType}");
                    logger.LogInformation($"Bootloader Version: {string.Join(".", USBInfo.BlVersion)}");
                }
            }
            catch (Exception e)
            {
                logger.LogError(e);
                throw new Exception(localizer["FIRMWARE_FAILED_TO_SET_BOOTLOADER_INFO_P2"]);
            }
        }

        /// <summary>
        /// Prepare command to read Product Info
        /// </summary>
        private async Task<SerialDataCommand> GetAppInfo()
        {
            SerialDataCommand cmd = firmwareConfig.CreateGetProductInfoUSBCommand();
            try
            {
                await usbCom.SendReceive(cmd, cancellationToken);
            }
            catch (Exception e)
            {
                logger.LogError(e);
                throw new Exception(localizer["FIRMWARE_FAILED_TO_GET_APPLICATION_INFO"]);
            }

            return cmd;
        }

        /// <summary>
        /// Set Bl model from app info
        /// </summary>
        /// <exception cref="Exception"></exception>
        private void SetAppInfo(byte[] data)
        {
            try
            {
                if (data != null && data.Length >= 10)
                {
                    // Byte 9 is cast straight to the enum, and a C# enum cast accepts values that
                    // have no named member.
                    USBInfo.BlModel = (USBInfo.BLModel)data[9];
                    logger.LogInformation($"Bootloader Model: {USBInfo.BlModel}");
                }
            }
            catch (Exception e)
            {
                logger.LogError(e);
                throw new Exception(localizer["FAILED_TO_SET_APPLICATION_INFO"]);
            }
        }

        /// <summary>
        /// Prepare command to read Hardware Version
        /// </summary>
        private async Task<SerialDataCommand> GetHwInfo()
        {
            SerialDataCommand cmd = firmwareConfig.CreateGetHardwareInfoCommand();
            try
            {
                await usbCom.SendReceive(cmd, cancellationToken);
            }
            catch (Exception e)
            {
                logger.LogError(e);
                throw new Exception(localizer["FIRMWARE_FAILED_TO_GET_HARDWARE_INFO"]);
            }

            return cmd;
        }

        /// <summary>
        /// Set HW version
        /// </summary>
        private void SetHwInfo(byte[] data)
        {
            try
            {
                // GetHWVersion returns 0 when the reply is rejected. In that case HwVersion stays
                // 0 and only an error is logged, with no exception.
                USBInfo.HwVersion = GetHWVersion(data);
                if (USBInfo.HwVersion == 0)
                {
                    logger.LogError("Failed to extract HW version.");
                    return;
                }

                logger.LogInformation($"HW version: {USBInfo.HwVersion}");
            }
            catch (Exception e)
            {
                logger.LogError(e);
                throw new Exception(localizer["FIRMWARE_FAILED_TO_SET_HARDWARE_INFO"]);
            }
        }

        /// <summary>
        /// Prepare command to read Hardware Version Extended
        /// </summary>
        private async Task<SerialDataCommand> GetHwExtendedInfo()
        {
            SerialDataCommand cmd = firmwareConfig.CreateGetHardwareInfoExtendedUSBCommand();
            try
            {
                await usbCom.SendReceive(cmd, cancellationToken);
            }
            catch (Exception e)
            {
                logger.LogError(e);
                throw new Exception(localizer["FIRMWARE_FAILED_TO_GET_HARDWARE_INFO_EXTENDED"]);
            }

            return cmd;
        }

        /// <summary>
        /// Set BL model from hw info extended
        /// </summary>
        /// <exception cref="Exception"></exception>
        private void SetHwExtendedInfo(byte[] data)
        {
            try
            {
                if (data != null && data.Length >= 5)
                {
                    // In the extended hardware reply, byte 4 holds the bootloader model. This
                    // overrides any model set earlier in the same query.
                    USBInfo.BlModel = (USBInfo.BLModel)data[4];
                    logger.LogInformation($"Bootloader Model: {USBInfo.BlModel}");
                }
            }
            catch (Exception e)
            {
                logger.LogError(e);
                throw new Exception(localizer["FIRMWARE_FAILED_TO_SET_HARDWARE_INFO_EXTENDED"]);
            }
        }

        /// <summary>
        /// Prepare command to read Software Version
        /// </summary>
        private async Task<SerialDataCommand> GetSwInfo()
        {
            // The software query carries a two-byte zero payload. GetSwVersion builds the command
            // again only to read its first data byte for comparison.
            SerialDataCommand cmd = firmwareConfig.CreateGetSoftwareInfoCommand(new byte[2]);
            try
            {
                await usbCom.SendReceive(cmd, cancellationToken);
            }
            catch (Exception e)
            {
                logger.LogError(e);
                throw new Exception(localizer["FIRMWARE_FAILED_TO_GET_SOFTWARE_INFO"]);
            }

            return cmd;
        }

        /// <summary>
        /// Set SW version
        /// </summary>
        private void SetSwInfo(byte[] data)
        {
            try
            {
                // GetSwVersion reports rejection through a null version instead of by throwing.
                GetSwVersion(data, out byte[] version);
                if (version == null)
                {
                    logger.LogError("Failed to extract SW version.");
                }

                USBInfo.SwVersion = version;
                logger.LogInformation($"SW version: {BitConverter.ToString(USBInfo.SwVersion)}");
            }
            catch (Exception e)
            {
                logger.LogError(e);
                throw new Exception(localizer["FIRMWARE_FAILED_TO_SET_SOFTWARE_INFO"]);
            }
        }

        /// <summary>
        /// Prepare command to read Bootloader Version
        /// </summary>
        private async Task<SerialDataCommand> GetBootLoaderInfo()
        {
            SerialDataCommand cmd = firmwareConfig.CreateGetBootloaderInfoUSBCommand();
            try
            {
                await usbCom.SendReceive(cmd, cancellationToken);
            }
            catch (Exception e)
            {
                logger.LogError(e);
                throw new Exception(localizer["FIRMWARE_FAILED_TO_GET_BOOTLOADER_INFO"]);
            }

            return cmd;
        }

        /// <summary>
        /// Set Boot Loader Type and Boot Loader Version
        /// </summary>
        private void SetBootLoaderInfo(byte[] data)
        {
            try
            {
                // BlType is assigned even when the reply is rejected, and then it becomes 0.
                // BlVersion keeps its reset null in that case because of the early return.
                USBInfo.BlType = GetAppBLInfo(data, out byte[] version);
                if (version == null)
                {
                    logger.LogError("Failed to extract Bootloader info.");
                    return;
                }

                USBInfo.BlVersion = version;
                logger.LogInformation($"Bootloader Type: {USBInfo.BlType}");
                logger.LogInformation($"Bootloader Version: {BitConverter.ToString(version)}");
            }
            catch (Exception e)
            {
                logger.LogError(e);
                throw new Exception(localizer["FIRMWARE_FAILED_TO_SET_BOOTLOADER_INFO"]);
            }
        }

        /// <summary>
        /// Extracts Hw version from data response
        /// </summary>
        public byte GetHWVersion(byte[] data)
        {
            // Needs at least 4 bytes and a first byte equal to the first data byte of either the
            // basic or the extended hardware command. It returns byte 3, and 0 means rejected.
            if (data.Length < 4 || ((data[0] != firmwareConfig.CreateGetHardwareInfoCommand().USBMessage.Data[0])
                                 && (data[0] != firmwareConfig.CreateGetHardwareInfoExtendedUSBCommand().USBMessage.Data[0])))
            {
                return 0;
            }

            return data[3];
        }

        /// <summary>
        /// Extracts Sw version from data response
        /// </summary>
        public void GetSwVersion(byte[] data, out byte[] version)
        {
            // The reply must be at least 4 bytes and must start with the same byte as the
            // software-info request built by the config.
            if (data.Length < 4 || data[0] != firmwareConfig.CreateGetSoftwareInfoCommand(new byte[1]).USBMessage.Data[0])
            {
                version = null;
                return;
            }

            version = new byte[firmwareConfig.SWVersionLength];
            // Copies SWVersionLength bytes starting at offset 2; a length of 3 takes bytes 2 to 4.
            // Array.Copy throws ArgumentException when data holds fewer than 2 + SWVersionLength
            // bytes, and SetSwInfo turns that into its localized failure.
            Array.Copy(data, 2, version, 0, firmwareConfig.SWVersionLength);
        }

        /// <summary>
        /// Extracts Application Boot Loader info from data response
        /// </summary>
        public byte GetAppBLInfo(byte[] data, out byte[] version)
        {
            // Accepts a reply of at least 4 bytes whose first byte matches the bootloader-info
            // request.
            if (data.Length < 4 || (data[0] != firmwareConfig.CreateGetBootloaderInfoUSBCommand().USBMessage.Data[0]))
            {
                version = null;
                return 0;
            }

            version = new byte[firmwareConfig.BLVersionLength];
            // The version starts at offset 3, and its length is set by the config.
            Array.Copy(data, 3, version, 0, firmwareConfig.BLVersionLength);

            // Byte 2 is the bootloader type. The caller stores it even when it is 0 from the
            // rejected branch above.
            return data[2];
        }

        /// <summary>
        /// Tells the bootloader to erase the sectors allocated for FW update. 
        /// </summary>
        /// <remarks>
        /// This process can affect different memories and take some time depending on the sectors value. 
        /// For example, 2 = Application flash, BL parameters in EEPROM, and Backup configuration in external EEPROM. 
        /// Make sure that the app doesn’t send another commands until the bootloader sends the response back.<br/>
        /// More info: FW Update Protocol > Overview > Firmware update tasks > Erasing   
        /// </remarks>
        private async Task EraseUSB()
        {
            try
            {
                // This closes whatever dialog is still open, such as the entering-bootloader one,
                // before opening the erasing dialog that BlankCheckUSB later retitles.
                firmwareProgressDialog?.Dispose();
                firmwareProgressDialog = userDialogs.Loading(localizer["FIRMWARE_ERASING"]);
                // No Parameters, cancel FW update
                if (blParams == null)
                {
                    logger.LogError("Missing bootloader parameters.");
                    throw new InvalidOperationException(localizer["FIRMWARE_FAILED_MISSING_BL_PARAMS"]);
                }

                //Bootloader
                if (USBInfo.BlType < 3)
                {
                    // Older bootloaders erase by sector range. The start must be at least 1 and
                    // the end no lower than the start, so a range of 2 to 1 is rejected. Both
                    // values are sent as one byte each.
                    if (blParams.SectorStart < 1 || blParams.SectorEnd < blParams.SectorStart)
                    {
                        var message = $"{localizer["FIRMWARE_FAILED_MISSING_BL_PARAMS"]}: {blParams.SectorStart} - {blParams.SectorEnd}";
                        logger.LogError(message);
                        throw new InvalidOperationException(message);
                    }

                    logger.LogInformation($"Erasing sectors {blParams.SectorStart} - {blParams.SectorEnd}...");
                    try
                    {
                        await usbCom.SendReceive(firmwareConfig.CreateEraseFirmwareCommand(new byte[] { blParams.SectorStart, blParams.SectorEnd }), cancellationToken);
                    }
                    catch (Exception e)
                    {
                        logger.LogError(e);
                        throw new Exception(localizer["FIRMWARE_FAILED_TO_ERASE"]);
                    }
                }
                else
                {
                    //Application
                    logger.LogInformation($"Erasing application...");
                    try
                    {
                        // Types 3 and up erase the whole application area. The single payload byte
                        // is the config's EraseAppType.
                        await usbCom.SendReceive(firmwareConfig.CreateEraseFirmwareP2Command(new byte[] { (byte)firmwareConfig.EraseAppType }), cancellationToken);
                    }
                    catch (Exception e)
                    {
                        logger.LogError(e);
                        throw new Exception(localizer["FIRMWARE_FAILED_TO_ERASE"]);
                    }
                }
            }
            catch (Exception e)
            {
                // The Failed event is raised here. The rethrow stops UpdateFirmwareUSB, whose
                // catch only resets state, so each failed step yields one Failed event.
                logger.LogError(e);
                OnDeviceUSBFWUEvent(USBFWUArgs.StatusType.Failed, e.Message);
                throw e;
            }
        }

        /// <summary>
        /// Request checksum blank calculation for the spaced pointed by sectors. 
        /// </summary>
        /// <remarks>
        /// More info: FW Update Protocol > Overview > Firmware update tasks > Blank Check
        /// </remarks>
        private async Task BlankCheckUSB()
        {
            // Only bootloader types below 3 run a blank check; newer types go straight to
            // programming.
            if (USBInfo.BlType < 3)
            {
                try
                {
                    // Title is set without a null check, so this relies on EraseUSB having opened
                    // its dialog just before.
                    firmwareProgressDialog.Title = localizer["FIRMWARE_BLANK_CHECKING"];
                    // No Parameters, cancel FW update
                    if (blParams == null)
                    {
                        logger.LogError("Missing bootloader parameters.");
                        throw new InvalidOperationException(localizer["FIRMWARE_FAILED_MISSING_BL_PARAMS"]);
                    }

                    logger.LogInformation($"Confirming erased sectors {blParams.SectorStart} - {blParams.SectorEnd}");
                    try
                    {
                        await usbCom.SendReceive(firmwareConfig.CreateBlankCheckCommand(new byte[] { blParams.SectorStart, blParams.SectorEnd }), cancellationToken);
                    }
                    catch (Exception e)
                    {
                        logger.LogError(e);
                        throw new Exception(localizer["FIRMWARE_FAILED_TO_BLANK_CHECK"]);
                    }
                }
                catch (Exception e)
                {
                    logger.LogError(e);
                    OnDeviceUSBFWUEvent(USBFWUArgs.StatusType.Failed, e.Message);
                    throw e;
                }
            }
        }

        /// <summary>
        /// Performs Erase, Blank Check and Programming of a given Firmware
        /// </summary>
        private async Task UpdateFirmwareUSB()
        {
            // Task.Run moves the whole sequence off the calling thread, so dialog and event calls
            // happen on a thread-pool thread. The steps run strictly in order: erase, blank check,
            // program, reboot. isUpdateCompleteUSB becomes true only after the reboot command, and
            // the next Connected event then finishes the update.
            await Task.Run(async () =>
            {
                try
                {
                    await EraseUSB();
                    await BlankCheckUSB();
                    await ProgramUSB();
                    await RebootDeviceUSB();
                    isUpdateCompleteUSB = true;
                }
                catch
                {
                    // Each step has already logged and raised Failed before rethrowing. This catch
                    // only clears the flags and closes the dialog, so a later reconnect is not
                    // taken for a finished update.
                    isUpdatingUSB = false;
                    isUpdateCompleteUSB = false;
                    firmwareProgressDialog?.Dispose();
                }
            });
        }

        /// <summary>
        /// Sends binary firmware and programs it to the device in blocks.
        /// </summary>
        /// <remarks>
        /// Last procedure of the update process. The Master process sends FW chunks and bootloader list them to install the FW into memory.<br/>
        /// More info: FW Update Protocol > Overview > Firmware update tasks > Programming
        /// </remarks>
        private async Task ProgramUSB()
        {
            try
            {
                firmwareProgressDialog?.Dispose();
                // The progress dialog replaces the erasing dialog and is updated once per block
                // sent.
                firmwareProgressDialog = userDialogs.Progress(localizer["FIRMWARE_UPDATE_PROGRESS_TITLE"]);
                int blocksize = firmwareConfig.USBBlockSize;
                // Older bootloaders receive each block with its absolute address. BytesWritten and
                // AddressCurrent start from values set in LoadBinaryUSB and advance together, so
                // each segment is copied from the image at the same offset it is written to.
                if (USBInfo.BlType < 3)
                {
                    //Bootloader
                    for (int i = 0; i < blParams.Firmware.Length; i += blocksize)
                    {
                        //This is the absolute address to start programming at
                        int seg_addr = blParams.AddressCurrent;

                        //Collect segment size (typically block size)
                        int seg_size = CalculateSegmentSize();
                        byte[] segment = new byte[seg_size];

                        //Collect the block of binary from the array by using an offset
                        Array.Copy(blParams.Firmware, blParams.BytesWritten, segment, 0, seg_size);
                        blParams.BytesWritten += seg_size;
                        blParams.AddressCurrent += seg_size;

                        //Prepare array with address to write, but offset by the starting address
                        byte[] seg_addr_buf = new byte[]
                        {
                            (byte)((seg_addr      ) & 0xFF),
                            (byte)((seg_addr >>  8) & 0xFF),
                            (byte)((seg_addr >> 16) & 0xFF),
                            (byte)((seg_addr >> 24) & 0xFF),
                        };

                        // The buffer is sized for a full block, so a short final segment is padded
                        // with zeros. With blocksize 256, a 100-byte final segment sends 4 + 256
                        // bytes with 156 trailing zeros, although the log shows 104.
                        byte[] data = new byte[seg_addr_buf.Length + blocksize];
                        Buffer.BlockCopy(seg_addr_buf, 0, data, 0, seg_addr_buf.Length);
                        Buffer.BlockCopy(segment, 0, data, seg_addr_buf.Length, seg_size);
                        logger.LogInformation($"Addr: {BitConverter.ToString(seg_addr_buf)} Size: {seg_size + seg_addr_buf.Length}");
                        SerialDataCommand cmd = firmwareConfig.CreateWriteBlockCommand(data);
                        await usbCom.SendReceive(cmd, cancellationToken);

                        //Progess Indicator
                        int perc = Convert.ToInt32((i + blocksize) / (double)blParams.Firmware.Length * 100d);
                        // The percentage is based on the end of the block, so the last value can
                        // pass 100. A 1000-byte image with 256-byte blocks gives 26, 51, 77 and
                        // then 102.
                        firmwareProgressDialog.PercentComplete = perc;
                    }
                }
                else
                {
                    //Application
                    for (int i = 0; i < blParams.Firmware.Length; i += blocksize)
                    {
                        // Newer bootloaders take no address. Each block starts with a flag byte
                        // that is 1 only on the final block. For 1000 bytes in 256-byte blocks,
                        // the block at offset 768 is final and carries 232 bytes with no padding.
                        bool last_segment = ((i + blocksize) >= blParams.Firmware.Length) ? true : false;
                        List<byte> data = new List<byte>();
                        data.Add((byte)(last_segment ? 1 : 0));
                        data.AddRange(blParams.Firmware.Skip(i).Take(blocksize));
                        SerialDataCommand cmd = firmwareConfig.CreateWriteBlockP2Command(data.ToArray());
                        await usbCom.SendReceive(cmd, cancellationToken);

                        //Progess Indicator
                        int perc = Convert.ToInt32((i + blocksize) / (double)blParams.Firmware.Length * 100d);
                        firmwareProgressDialog.PercentComplete = perc;
                    }
                }
            }
            catch (Exception e)
            {
                logger.LogError(e);
                // Subscribers receive the generic program-block message rather than the
                // exception's own text.
                OnDeviceUSBFWUEvent(USBFWUArgs.StatusType.Failed, localizer["FIRMWARE_FAILED_TO_PROGRAM_BLOCK"]);
                throw e;
            }
        }

        /// <summary>
        /// Calculates segment size
        /// </summary>
        private int CalculateSegmentSize()
        {
            // Remaining bytes are AppSize minus the distance already written from AddressStart.
            // With AppSize 1000, a 256-byte block size and 768 bytes written, 232 remains and is
            // returned; otherwise a full block is returned.
            if (blParams.AppSize - (blParams.AddressCurrent - blParams.AddressStart) < firmwareConfig.USBBlockSize)
            {
                return blParams.AppSize - (blParams.AddressCurrent - blParams.AddressStart);
            }
            return firmwareConfig.USBBlockSize;
        }

        /// <summary>
        /// Sends command to restart device. Process will automatically reconnect to a newer USB
        /// </summary>
        private async Task RebootDeviceUSB()
        {
            //Send reboot command
            try
            {
                firmwareProgressDialog?.Dispose();
                firmwareProgressDialog = userDialogs.Loading(localizer["FIRMWARE_UPDATE_PROGRESS_RESTART"]);
                // When the update started directly from LoadBinaryUSB, the flag is still true at
                // this point. Clearing it keeps the post-reboot reconnect from being read as a
                // request to start another update if the device comes back in bootloader mode.
                isUpdatingUSB = false;
                // No Parameters, cancel FW update
                if (blParams == null)
                {
                    logger.LogError("Missing bootloader parameters.");
                    throw new InvalidOperationException(localizer["FIRMWARE_FAILED_MISSING_BL_PARAMS"]);
                }
                try
                {
                    logger.LogDebug("Rebooting device...");
                    bool preboot = false;
                    // Convert.ToByte(false) is 0, so the payload is a single zero byte.
                    await usbCom.Send(firmwareConfig.CreateFirmwareRebootCommand(new byte[] { Convert.ToByte(preboot) }), cancellationToken);
                    //Expecting the pipe to be closed, no need to wait for a reply
                }
                catch (Exception e)
                {
                    // A failed reboot send is only logged. The step still completes, so
                    // UpdateFirmwareUSB goes on to mark the update complete.
                    logger.LogError(e);
                    isUpdatingUSB = false;
                }
            }
            catch (Exception e)
            {
                logger.LogError(e);
                OnDeviceUSBFWUEvent(USBFWUArgs.StatusType.Failed, e.Message);
                throw e;
            }
        }

        #region Ble

        /// <summary>
        /// Starts the BLE firmware erase/program/reset process
        /// </summary>
        public async Task LoadBinaryBLE(string filePath, CancellationToken token)
        {
            // Each call resolves a fresh communicator, config and product from the container. This
            // local product shadows the injected field.
            IBootloaderCom bootloaderCom = app.IocManager.Resolve<IBootloaderCom>();
            firmwareConfig = app.IocManager.Resolve<FirmwareConfig>();
            IProduct product = app.IocManager.Resolve<IProduct>();

            try
            {
                //Set the bootloader params
                string message = string.Empty;
                string extension = Path.GetExtension(filePath);
                logger.LogDebug($"Checking file extension...");
                // Same case-sensitive check as the USB path, done here before any connection is
                // opened.
                if (extension != ".bin" && extension != ".slcf")
                {
                    message = localizer["FIRMWARE_FAILED_INVALID_FILE_EXTENSION"] + ": " + extension;
                    throw new NotSupportedException(message);
                }

                // Only BlobType is set, which is what ReadFirmwareFile needs to choose its parser.
                blParams = new BootLoaderData
                {
                    BlobType = extension == ".bin" ? BootLoaderData.FileType.Bin : BootLoaderData.FileType.Slcf
                };

                //Start with bootloader connection
                logger.LogDebug($"Initializing bootloaderCom...");
                // The bootloader link is initialized before any request is sent, and the commands
                // below depend on it.
                bootloaderCom.Initialize();

                //Read bootloader Info
                //[0] = VERSION_MAJOR
                //[1] = VERSION_MINOR
                //[2] = VERSION_BUILD
                //[3] = PROTOCOL
                //[4-7] = APP_ADDRESS
                //[8-11] = END_ADDRESS
                logger.LogDebug($"Fetching bootloader info...");
                SerialDataCommand blInfoCmd = firmwareConfig.CreateGetFirmwareBlInfoCommand();
                await bootloaderCom.SendReceive(blInfoCmd, token);
                List<byte> blInfoData = blInfoCmd.Response.ReceivedBootloaderMessage.Data.ToList();

                //Read product info
                //[0] = CONFIG_PRODUCT_ID
                //[1] = BOARD_PROFILE
                //[2] = HW_VERSION
                //[3] = SW_VERSION
                //[4] = INPUT0
                //[5] = INPUT1
                //[6] = INPUT2
                //[7] = OUTPUT0
                //[8] = OUTPUT1
                //[9] = OUTPUT2
                //[10] = AMP_MODEL
                logger.LogDebug($"Fetching product info...");
                SerialDataCommand productInfoCmd = firmwareConfig.CreateGetProductInfoBLCommand();
                await bootloaderCom.SendReceive(productInfoCmd, token);
                List<byte> productInfoData = productInfoCmd.Response.ReceivedBootloaderMessage.Data.ToList();

                //Read the FW image
                logger.LogDebug($"Reading firmware file...");
                // Byte 10 of the product info gives the model, byte 3 of the bootloader info gives
                // the protocol used as the type gate, and the product id comes from the resolved
                // product rather than from USBInfo. A reply too short for these indexes throws and
                // goes to the catch below.
                List<byte> firmware = await ReadFirmwareFile(filePath, (USBInfo.BLModel)productInfoData[10], blInfoData[3], product.DeviceInfo.ProductInfo.Id);

                //Check if the file is supported by the current bootloader
                logger.LogDebug($"Checking firmware length requirement...");
                // The check uses the configured maximum directly, because blParams carries no size
                // on this path.
                if (firmware.Count > firmwareConfig.AppSizeBin)
                {
                    message = $"{localizer["FIRMWARE_FAILED_FILE_TO_LARGE"]}: {firmware.Count} > {firmwareConfig.AppSizeBin}";
                    logger.LogError(message);
                    throw new ArgumentException(message);
                }

                //Start the update process in App-In, erasing app memory and reseting to Bootloader
                await EraseBLE(bootloaderCom, token);
                await ProgramBLE(bootloaderCom, firmware.ToArray(), token);
                await RebootBLE(bootloaderCom, token);

                //Terminate to flush and close connection
                logger.LogDebug($"Unregistering bootloaderCom listeners...");
                // The communicator is disposed, if it supports that, before its characteristic
                // listeners are unregistered.
                if (bootloaderCom is IDisposable d)
                {
                    d.Dispose();
                }

                bootloaderCom.UnRegisterCharacteristicsListeners();
                firmwareProgressDialog?.Dispose();
            }
            catch (Exception e)
            {
                logger.LogError(e);
                firmwareProgressDialog?.Dispose();
                // Cleanup mirrors the success path. An error while unregistering is only logged,
                // so it cannot hide the original exception.
                if (bootloaderCom is IDisposable d)
                {
                    d.Dispose();
                }

                try
                {
                    bootloaderCom.UnRegisterCharacteristicsListeners();
                }
                catch (Exception e1)
                {
                    logger.LogError(e1);
                }

                // The caller receives the original exception unless its message is empty, in which
                // case a generic localized one is thrown. No DeviceUSBFWUEvent is raised on the
                // BLE path.
                throw !string.IsNullOrEmpty(e.Message) ? e : new Exception(localizer["FAILED_TO_INSTALL_FIRMWARE_MESSAGE"]);
            }
        }

        /// <summary>
        /// Requests erase cmd using BL3 protocol for BLE
        /// </summary>
        private async Task EraseBLE(IBootloaderCom bootloaderCom, CancellationToken token)
        {
            try
            {
                logger.LogDebug($"Erasing BLE firmware...");
                SerialDataCommand cmd = firmwareConfig.CreateEraseBLECommand();
                // ProgramBLE closes this dialog when it opens its own, which LoadBinaryBLE closes,
                // both on success and in its catch.
                firmwareProgressDialog = userDialogs.Loading(localizer["FIRMWARE_ERASING"]);
                // Only a failure of SendReceive itself stops the update here. Unlike ProgramBLE's
                // per-block check, the erase reply's contents are not inspected.
                await bootloaderCom.SendReceive(cmd, token);
            }
            catch (Exception e)
            {
                logger.LogError(e);
                throw new Exception(localizer["FIRMWARE_FAILED_TO_ERASE"]);
            }
        }

        /// <summary>
        /// Program/Write the firmware file into the BLE bootloader
        /// </summary>
        private async Task ProgramBLE(IBootloaderCom bootloaderCom, byte[] firmware, CancellationToken token)
        {
            logger.LogDebug($"Programing BLE firmware...");
            firmwareProgressDialog?.Dispose();
            firmwareProgressDialog = userDialogs.Progress(localizer["FIRMWARE_UPDATE_PROGRESS_TITLE"]);
            // BLE blocks use their own configured size, separate from the USB block size.
            int blocksize = firmwareConfig.BLEBlockSize;
            for (int i = 0; i < firmware.Length; i += blocksize)
            {
                SerialDataCommand cmd;
                //The answer is the last returned byte in the reply message
                //SUCCESS = 0
                //ERROR_WRONG_ADDRESS = 1
                //ERROR_CRC_CALC = 2
                //ERROR_ID = 3
                //ERROR_ERASE = 4
                //ERROR_UNKNOWN = 5
                //ERROR_WRONG_PROTOCOL = 6
                //ERROR_WRONG_MESSAGE = 7
                byte reply;

                try
                {
                    // Same framing as the newer USB path: a leading flag byte, 1 only on the final
                    // block, then up to blocksize bytes of the image without padding.
                    bool last_segment = ((i + blocksize) >= firmware.Length) ? true : false;
                    List<byte> data = new List<byte>();
                    data.Add((byte)(last_segment ? 1 : 0));
                    data.AddRange(firmware.Skip(i).Take(blocksize));
                    cmd = firmwareConfig.CreateWriteBlockBLECommand(data.ToArray());
                    await bootloaderCom.SendReceive(cmd, token);

                    //Progess Indicator
                    int perc = Convert.ToInt32((i + blocksize) / (double)firmware.Length * 100d);
                    // As on USB, the value is based on the end of the block, so the final update
                    // can pass 100.
                    firmwareProgressDialog.PercentComplete = perc;
                }
                catch (Exception e)
                {
                    logger.LogError(e);
                    throw new Exception(localizer["FIRMWARE_FAILED_TO_PROGRAM_BLOCK"]);
                }

                // This read sits outside the try, so an error here, such as Last on an empty
                // reply, propagates without the localized wrapper.
                reply = cmd.Response.ReceivedBootloaderMessage.Data.Last();
                if (reply != firmwareConfig.ReplySuccessStatusCode)
                {
                    string message;
                    // A known status code maps to a localization key for its own message. Any
                    // other non-success code gets the generic program-block message. Either way,
                    // the remaining blocks are not sent.
                    if (firmwareConfig.FirmwareResponseMessages.TryGetValue(reply, out message))
                    {
                        throw new Exception(localizer[message]);
                    }
                    else
                    {
                        throw new Exception(localizer["FIRMWARE_FAILED_TO_PROGRAM_BLOCK"]);
                    }
                }
            }
        }

        /// <summary>
        /// Sends the request to reboot the CPU after the BLE FW update
        /// </summary>
        private async Task RebootBLE(IBootloaderCom bootloaderCom, CancellationToken token)
        {
            //Send reboot command
            try
            {
                logger.LogDebug($"Rebooting BLE firmware update...");
                SerialDataCommand cmd = firmwareConfig.CreateRebootBLECommand();
                // Send is used rather than SendReceive, because the device reboots and may not
                // reply.
                await bootloaderCom.Send(cmd, token);
            }
            catch (Exception e)
            {
                logger.LogError(e);
                //Let BLE disconnect normally
            }
        }

        #endregion Ble
    }
}
