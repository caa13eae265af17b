/*
 * Drives a device-discovery list: it listens for Bluetooth LE advertisements, keeps only those
 * with parseable manufacturer data and a recognised service, and turns each new device into a list
 * row. The rows live in DeviceInfoViewModels, which is rebuilt into product groups with header
 * rows after every addition, while items holds one container per serial/id pair. Each added device
 * starts a cloud download of its information; the downloads run one at a time through
 * downloadInfoSemaphore and report progress through the device's Synchronized state and the
 * ItemUpdated event. On iOS, row-level ItemUpdated events mirror every insert and removal, and
 * ItemsUpdated signals a whole-list change on every platform. OnPrepare must hook the adapter, USB
 * and messenger events before scanning, and Dispose unhooks them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using ValviMex.Logging.AppCenter;
using AlvoRia.Messages;
using AlvoRia.Models;
using AlvoRia.Models.BLE;
using AlvoRia.Models.Controls.List;
using AlvoRia.Models.Products;
using AlvoRia.Services;
using AlvoRia.Services.App;
using AlvoRia.Services.BLE;
using AlvoRia.Services.DeviceConfiguration;
using AlvoRia.Services.Globalization;
using AlvoRia.Services.ValviMexWebsiteApiService;
using AlvoRia.Services.Settings;
using AlvoRia.Services.USB;
using AlvoRia.ViewModels.Scan;
using eConnectAPI = ValviMex.eConnect.MobileClientApi;
using AlvoRia.Services.User;
using Acr.UserDialogs;
using ValviMex.MessengerHub;
using ValviMex.Localization;
using System.Net.Http;
using ValviMex.eConnect.MobileClientApi;
using AlvoRia.ViewModels.DeviceFirmware;
using BleDeviceInfo = AlvoRia.Models.BLE.BleDeviceInfo;
using DeviceInfo = AlvoRia.Models.Products.DeviceInfo;

namespace AlvoRia.ViewModels
{
	public class ScanViewModel : ViewModel
	{
		#region Private Variables
		/// <summary>
		/// One DeviceContainer per discovered serial/id pair, used for duplicate checks. It also
		/// keeps containers whose DeviceInfo is null, so its count can exceed the number of device
		/// rows.
		/// </summary>
		private List<DeviceContainer> items;

		private bool isRefreshIndicationVisible;
		/// <summary>
		/// Admits one advertisement handler at a time, so the duplicate check and the add run as
		/// one step.
		/// </summary>
		private SemaphoreSlim addItemSemaphore;
		/// <summary>
		/// Admits one cloud call at a time. Dispose sets it to null, and after that CloudCall
		/// returns early.
		/// </summary>
		private SemaphoreSlim downloadInfoSemaphore;

		private IAdapter adapter;
		private eConnectAPI.IEConnectMobileClientApi eConnectApi;
		private ISettingsService settingsService;
		private IUserService userService;
		private ILocalizer localizer;
		private ISystemFeatureMonitorService monitor;
		private ValviMex.MessengerHub.IMessengerHub messengerHub;
		private IValviMexWebsiteApi websiteApi;
		private ILogger logger;
		private IApp app;
		private ICultureProvider culture;
		private IUserDialogs userDialogs;
		private Services.Navigation.INavigationManagerHelper navigationManagerHelper;

		private IUSBCom usbCom;
		private ManufacturerDataParser manufacturerDataParser;


		/// <summary>
		/// Cancels the adapter scan. Scan replaces this source and the sync source below on every
		/// run.
		/// </summary>
		private CancellationTokenSource scanCancellationTokenSource;
		private CancellationToken scanCancellationToken;

		/// <summary>
		/// Cancels cloud downloads started for scanned devices.
		/// </summary>
		private CancellationTokenSource syncCancellationTokenSource;
		private CancellationToken syncCancellationToken;

		private ValviMex.MessengerHub.SubscriptionToken deviceInfoUpdatedSubscriptionToken;
		#endregion

		#region Public Variables
		/// <summary>
		/// A mixed list of HeaderViewModel and ScanDeviceViewModel rows, hence the object type.
		/// Indexes in ItemUpdated events refer to positions in this list.
		/// </summary>
		public List<object> DeviceInfoViewModels;

		public bool IsScanning => adapter.IsScanning;

		public bool IsRefreshIndicationVisible
		{
			get => isRefreshIndicationVisible;
			set => SetProperty(ref isRefreshIndicationVisible, value);
		}

		public event EventHandler<PositionUpdatedEventArgs> ItemUpdated;
		public event EventHandler ItemsUpdated;
		#endregion


		public string Title => localizer["APPNAME"];

		public string ScanDefaultText => localizer["SCAN_DEFAULT_TEXT"];

		/// <summary>
		/// Header rows count too, but a header is only ever added together with a device row.
		/// </summary>
		public bool IsPlaceholderHidden => DeviceInfoViewModels.Count > 0;

		public ScanViewModel(IMessengerHub messengerHub, IAdapter adapter, eConnectAPI.IEConnectMobileClientApi eConnectApi,
							 IUserService userService, ISettingsService settingsService, ILocalizer localizer, ISystemFeatureMonitorService monitor,
							 IValviMexWebsiteApi websiteApi, IApp app, ILogger logger, ICultureProvider culture,
							 IUserDialogs userDialogs, Services.Navigation.INavigationManagerHelper navigationManagerHelper, IUSBCom usbCom)
		{
			items = new List<DeviceContainer>();
			DeviceInfoViewModels = new List<object>();

			addItemSemaphore = new SemaphoreSlim(1);
			downloadInfoSemaphore = new SemaphoreSlim(1);

			manufacturerDataParser = new ManufacturerDataParser();

			this.logger = logger;
			this.messengerHub = messengerHub;
			this.adapter = adapter;
			this.eConnectApi = eConnectApi;
			this.userService = userService;
			this.settingsService = settingsService;
			this.localizer = localizer;
			this.monitor = monitor;
			this.app = app;
			this.websiteApi = websiteApi;
			this.culture = culture;
			this.userDialogs = userDialogs;
			this.navigationManagerHelper = navigationManagerHelper;
			this.usbCom = usbCom;

			// These sources are created here so Scan can dispose the current ones without a null
			// check before replacing them.
			scanCancellationTokenSource = new CancellationTokenSource();
			scanCancellationToken = scanCancellationTokenSource.Token;

			syncCancellationTokenSource = new CancellationTokenSource();
			syncCancellationToken = syncCancellationTokenSource.Token;

			IsRefreshIndicationVisible = false;
		}

		#region Overrides

		/// <summary>
		/// Hooks the adapter, USB and messenger events before the first Scan, so advertisements
		/// that arrive during the scan reach a handler.
		/// </summary>
		protected async override void OnPrepare()
		{
			adapter.DeviceAdvertised += Adapter_DeviceAdvertised;
			adapter.ScanTimeoutElapsed += Adapter_ScanTimeoutElapsed;

			usbCom.OnUSBUnplugged += UsbCom_OnUSBUnplugged;
			deviceInfoUpdatedSubscriptionToken = messengerHub.Subscribe<AlvoRia.Messages.DeviceInfoUpdatedMessage>(DeviceInfoUpdated);

			await Scan();
		}

		private void UsbCom_OnUSBUnplugged(object sender, EventArgs e)
		{
			// Passing items.Count as the displayed count makes the loop in RefreshItems run zero
			// times, so only ItemsUpdated fires.
			RefreshItems(items.Count);
		}

		/// <summary>
		/// Recreates the semaphores and token sources for reuse after Dispose, which disposes them
		/// and nulls downloadInfoSemaphore. It then runs OnPrepare again to hook the events and
		/// scan.
		/// </summary>
		public void InitViewModel()
		{
			addItemSemaphore = new SemaphoreSlim(1);
			downloadInfoSemaphore = new SemaphoreSlim(1);

			scanCancellationTokenSource = new CancellationTokenSource();
			scanCancellationToken = scanCancellationTokenSource.Token;

			syncCancellationTokenSource = new CancellationTokenSource();
			syncCancellationToken = syncCancellationTokenSource.Token;

			IsRefreshIndicationVisible = false;

			OnPrepare();
		}

		#endregion

		#region Veiw Model Logic

		/// <summary>
		/// The handler is async void, so the adapter does not wait for it. The semaphore queues
		/// concurrent advertisements, so two advertisements for the same device cannot both pass
		/// the duplicate check.
		/// </summary>
		private async void Adapter_DeviceAdvertised(object sender, DeviceEventArgs e)
		{
			// Protect with semaphore, to make it safe to run parallel scans
			await addItemSemaphore.WaitAsync();
			try
			{
				ManageFoundBleDevice(e.Device);
			}
			finally
			{
				addItemSemaphore.Release();
			}
		}

		/// <summary>
		/// A vendor id of 59910 selects the NUS service whatever UUIDs are advertised. Otherwise
		/// the first complete 128-bit UUID record must equal the V1 service UUID. A null result
		/// makes the caller ignore the device.
		/// </summary>
		private BleService? GetBleService(IDevice device, ManufacturerData manufacturerData)
		{
			if (manufacturerData.VendorId == 59910)
			{
				return BleConstants.NUSBleService;
			}
			else
			{
				var ad = device.AdvertisementRecords.Where(ar => ar.Type == AdvertisementRecordType.UuidsComplete128Bit).FirstOrDefault();
				if (ad == null)
				{
					return null;
				}
				else if (BleConstants.ValviMexV1BleService.Service.Equals(ad.Data))
				{
					return BleConstants.ValviMexV1BleService;
				}
			}

			return null;
		}

		private void ManageFoundBleDevice(IDevice device)
		{
			// Only the first manufacturer-specific record is used. A device with no such record,
			// with unparseable data, or with no recognised service is dropped without a log entry.
			var ad = device.AdvertisementRecords.Where(ar => ar.Type == AdvertisementRecordType.ManufacturerSpecificData).FirstOrDefault();
			if (ad == null)
			{
				return;
			}

			var manufacturerData = manufacturerDataParser.Parse(ad.Data);
			if (manufacturerData == null)
			{
				return;
			}

			var service = GetBleService(device, manufacturerData);
			if (service == null)
			{
				return;
			}


			BleDeviceInfo bleDeviceInfo = new BleDeviceInfo
			{
				BleService = service.Value,
				ManufacturerData = manufacturerData,
				LeDevice = device,
				Rssi = device.Rssi
			};

			// Devices are told apart by the manufacturer Serial and Id, not by BLE identity. A
			// repeated advertisement returns here and does not refresh the stored Rssi.
			if (BleDeviceExists(items.Select(i => i.BLEDeviceInfo), bleDeviceInfo))
			{
				return;
			}

			// FromBleAdvertisement may return null. The container is still stored, so later
			// advertisements of that device are treated as duplicates, but it gets no row.
			DeviceInfo newDevice = DeviceInfo.FromBleAdvertisement(bleDeviceInfo.ManufacturerData, bleDeviceInfo.LeDevice, bleDeviceInfo.BleService);
			if (newDevice != null)
			{
				newDevice.SupportBleBootloader = manufacturerData.SupportBleBootloader;
				newDevice.IsInBootloader = manufacturerData.IsInBootloader;
				// The bootloader model follows the advertised flag: BLE when BLE bootloading is
				// supported, Standard otherwise.
				if (newDevice.SupportBleBootloader)
				{
					newDevice.BlModel = USBInfo.BLModel.BLE;
				}
				else
				{
					newDevice.BlModel = USBInfo.BLModel.Standard;
				}
			}


			DeviceContainer container = new DeviceContainer
			{
				BLEDeviceInfo = bleDeviceInfo,
				DeviceInfo = newDevice
			};

			AddDeviceContainer(container);
		}

		/// <summary>
		/// Stores the container first, then builds a row and wires its click callbacks. It starts
		/// the cloud download without awaiting it, sets the firmware button, and finally regroups
		/// the whole list.
		/// </summary>
		private void AddDeviceContainer(DeviceContainer deviceContainer)
		{
			items.Add(deviceContainer);
			if (deviceContainer.DeviceInfo == null)
			{
				return;
			}


			ScanDeviceViewModel vmItem = new ScanDeviceViewModel(deviceContainer.DeviceInfo, localizer);
			vmItem.OnClick = (obj) => DeviceClickedConnect((ScanDeviceViewModel)obj);
			vmItem.OnConnectButtonClick = (obj) => DeviceClickedConnect((ScanDeviceViewModel)obj);
			vmItem.OnDownloadPendingConfigurationClick = (obj) => DeviceClickedDownloadPendingConfiguration((ScanDeviceViewModel)obj);
			vmItem.OnManualClick = (obj) => DeviceClickedManual((ScanDeviceViewModel)obj);
			vmItem.OnUpateFirmwareClick = (obj) => UpdateDeviceFirmwareBLE((ScanDeviceViewModel)obj);

			DeviceInfoViewModels.Add(vmItem);

			// On iOS the append is announced at its raw index before GroupScannedItems reorders
			// the list.
			if (app.Platform == PlatformType.IOS)
			{
				ItemUpdated?.Invoke(this, new PositionUpdatedEventArgs(DeviceInfoViewModels.IndexOf(vmItem), PositionUpdatedEventArgs.ItemChange.Added));
			}


			if (deviceContainer.DeviceInfo != null)
			{
				// The task is discarded. CloudCall catches its exceptions and turns them into the
				// device's Failed state and message.
				_ = DownloadDeviceInfo(deviceContainer.DeviceInfo, syncCancellationToken);

				// Only SL6 products that support BLE bootloading show the firmware button. Every
				// other device has both flags forced to false.
				if (deviceContainer.DeviceInfo.ProductInfo.Id == Products.SL6.ID && deviceContainer.DeviceInfo.SupportBleBootloader)
				{
					vmItem.ShowFirmwareBtn = deviceContainer.DeviceInfo.SupportBleBootloader;
					vmItem.IsInBootloader = deviceContainer.DeviceInfo.IsInBootloader;
					if (app.Platform == PlatformType.IOS)
					{
						ItemUpdated?.Invoke(this, new PositionUpdatedEventArgs(DeviceInfoViewModels.IndexOf(vmItem), PositionUpdatedEventArgs.ItemChange.Updated));
					}
				}
				else
				{
					vmItem.ShowFirmwareBtn = false;
					vmItem.IsInBootloader = false;
				}
			}

			GroupScannedItems();

		}

		private void UpdateDeviceFirmwareBLE(ScanDeviceViewModel scanDeviceViewModel)
		{

			EnterBLEFirmwareUpdate(scanDeviceViewModel);
		}

		private void EnterUSBFirmwareUpdate(ScanDeviceViewModel scanDeviceViewModel)
		{
			// Enters product scope with a new DeviceInfo built from ProductInfo alone and the USB
			// communication type, then pushes the firmware update root view.
			app.EnterProductScope(new DeviceInfo(scanDeviceViewModel.DeviceInfo.ProductInfo), typeof(AlvoRia.Services.USB.USBCom));
			messengerHub.PublishAsync(this, new PushViewModelMessage(typeof(FirmwareUpdateRootViewModel), PushSettings.DisposeSource));
		}

		private void EnterBLEFirmwareUpdate(ScanDeviceViewModel scanDeviceViewModel)
		{
			// Uses the scanned DeviceInfo with the BLE interface. The firmware view gets the
			// product's firmware name as its path, a forced device downloader, and the current
			// bootloader state.
			app.EnterProductScope(scanDeviceViewModel.DeviceInfo, typeof(AlvoRia.ComInterfaces.Ble.IBleCom));
			messengerHub.PublishAsync(this, new PushViewModelMessage(
				typeof(DeviceFirmwareViewModel),
				PushSettings.DisposeSource,
				DeviceFirmwareViewModel.Config.Create(
					showDialogVersionCheckFail: true,
					pathOrUrl: scanDeviceViewModel.DeviceInfo.ProductInfo.DeviceFirmwareName,
					forceDeviceDownloader: true,
					isInBootloader: scanDeviceViewModel.DeviceInfo.IsInBootloader)));
		}

		private bool BleDeviceExists(IEnumerable<BleDeviceInfo> bleDeviceInfos, BleDeviceInfo bleDeviceInfo)
		{
			// Both Serial and Id must match. For example, the same serial with a different Id
			// counts as a new device.
			return bleDeviceInfos.Where(bdi => bdi.ManufacturerData.Serial == bleDeviceInfo.ManufacturerData.Serial)
						  .Where(bdi => bdi.ManufacturerData.Id == bleDeviceInfo.ManufacturerData.Id)
						  .Any();
		}

		private async void Adapter_ScanTimeoutElapsed(object sender, EventArgs e)
		{
			// The timeout comes from ScanTime set in Scan. Stopping here also raises IsScanning,
			// so bound controls update.
			await StopScan();
		}

		private void DeviceInfoUpdated(object sender, AlvoRia.Messages.DeviceInfoUpdatedMessage message)
		{
			// Finds the first device row with the message's serial and announces it as Updated.
			// Header rows never match, and when nothing matches no event is raised. This runs on
			// every platform, not only iOS.
			int index = DeviceInfoViewModels.FindIndex((item) =>
			{
				if (item is ScanDeviceViewModel vm)
				{
					return vm.DeviceInfo.Serial == message.DeviceInfo.Serial;
				}
				return false;
			});
			if (index != -1)
			{
				ItemUpdated?.Invoke(this, new PositionUpdatedEventArgs(index, PositionUpdatedEventArgs.ItemChange.Updated));
			}
		}

		public async void DeviceClickedConnect(ScanDeviceViewModel deviceInfoVm)
		{
			// A device in its bootloader is not connected normally. The user is offered the BLE
			// firmware update instead, and the method returns whichever answer is given.
			if (deviceInfoVm.DeviceInfo.IsInBootloader)
			{
				var result = await userDialogs.ConfirmAsync(new ConfirmConfig
				{
					Title = localizer["FIRMWARE_UPDATE_DIALOG_TITLE_BOOTLOADER"],
					Message = localizer["FIRMWARE_UPDATE_DIALOG_MESSAGE_BOOTLOADER"],
					OkText = localizer["OK"],
					CancelText = localizer["CANCEL"]
				});
				if (result)
				{
					UpdateDeviceFirmwareBLE(deviceInfoVm);
				}
				return;
			}
			DeviceInfo di = deviceInfoVm.DeviceInfo;

			logger.LogDebug(di.ProductInfo.Name + " Clicked for connection");
			// IsDisabled is set by CloudCall, for example for unsupported SL6 firmware, so clicks
			// on such devices do nothing.
			if (!di.IsDisabled)
			{
				app.EnterProductScope(di, typeof(AlvoRia.ComInterfaces.Ble.IBleCom));
				messengerHub.PublishAsync(this, new PushViewModelMessage(typeof(ConnectionViewModel)));
			}
		}

		public async void DeviceClickedDownloadPendingConfiguration(ScanDeviceViewModel deviceInfoVm)
		{
			DeviceInfo di = deviceInfoVm.DeviceInfo;

			logger.LogDebug(di.ProductInfo.Name + " Clicked for downloading pending configuration");
			if (!di.IsDisabled)
			{
				try
				{
					// Device information is downloaded first, so HasPendingConfiguration reflects
					// the cloud before the configuration itself is fetched.
					using (userDialogs.Loading(localizer["LOADING"]))
					{
						await DownloadDeviceInfo(di, syncCancellationToken);
						await DownloadPendingConfiguration(di, syncCancellationToken);
					}
				}
				catch (Exception ex)
				{
					logger.LogTrace(ex);
					userDialogs.Alert(ex.Message, localizer["ERROR"]);
				}
			}
		}


		public async void DeviceClickedManual(ScanDeviceViewModel deviceInfoVm)
		{
			DeviceInfo di = deviceInfoVm.DeviceInfo;

			logger.LogDebug(di.ProductInfo.Name + " Clicked for downloading manuals");
			if (!di.IsDisabled)
			{
				try
				{
					IEnumerable<DocumentInfo> documentInfos = null;

					try
					{
						using (userDialogs.Loading())
						{
							// Fetches documents for the product's article number in the current UI
							// language, with a loading dialog shown while the request runs.
							documentInfos = await websiteApi.GetDocuments(di.ProductInfo.ArticleNumber, "manualer", culture.CurrentUICulture.TwoLetterISOLanguageName);
						}
					}
					catch (Exception e)
					{
						throw e;
					}

					// No documents shows an alert and one document opens directly. With more, an
					// action sheet offers one option per document plus Cancel.
					if (documentInfos.Count() == 0)
					{
						userDialogs.Alert(localizer["NO_DOCUMENTS_FOUND"]);
						return;
					}
					else if (documentInfos.Count() == 1)
					{
						OpenDocument(documentInfos.First());
						return;
					}
					else
					{
						ActionSheetConfig actionConfig = new ActionSheetConfig
						{
							Title = localizer["SELECT_DOCUMENT"],
							Options = documentInfos.Select(doc => new ActionSheetOption(doc.Name, () => OpenDocument(doc))).ToList()
						}.SetCancel(localizer["CANCEL"]);

						userDialogs.ActionSheet(actionConfig);
					}
				}
				catch (Exception ex)
				{
					logger.LogTrace(ex);
					userDialogs.Alert(ex.Message, localizer["FAILED_REQUEST"]);
				}

			}
		}

		private void OpenDocument(DocumentInfo doc)
		{
			// The publish is not awaited; opening the document is left to whoever handles
			// OpenPdfMessage.
			messengerHub.PublishAsync(this, new OpenPdfMessage
			{
				Name = doc.Name,
				Url = doc.Url
			});
		}
		#endregion

		#region Scanning
		/// <summary>
		/// Steps run in order: return if already scanning; check system features, and on failure
		/// wait 500 ms and push the sanity-check view; apply the preferences; replace both token
		/// sources; attempt a cloud login; then start the scan.
		/// </summary>
		public async Task Scan()
		{
			if (IsScanning)
			{
				return;
			}

			if (!await monitor.CheckAllFeatures(CancellationToken.None))
			{
				await Task.Delay(500);
				messengerHub.PublishAsync(this, new PushViewModelMessage(typeof(SanityCheckViewModel)));
				return;
			}


			// ScanTime is in seconds and the adapter takes milliseconds, so a ScanTime of 10
			// becomes 10000.
			adapter.ScanTimeout = this.settingsService.Preferences.ScanTime * 1000;
			adapter.ScanMode = this.settingsService.Preferences.ScanMode;

			scanCancellationTokenSource.Dispose();
			scanCancellationTokenSource = new CancellationTokenSource();
			scanCancellationToken = scanCancellationTokenSource.Token;

			syncCancellationTokenSource.Dispose();
			syncCancellationTokenSource = new CancellationTokenSource();
			syncCancellationToken = syncCancellationTokenSource.Token;

			// The login result is not used, so scanning starts either way. The attempt is bounded
			// by the EConnectApiTimeout preference.
			await IsUserVerifiedOnCloud(syncCancellationToken);

			// Not awaited, so Scan returns while the adapter keeps scanning. The 100 ms delay
			// gives the adapter time to report IsScanning before bindings are told.
			InternalStartScan();
			await Task.Delay(100);
			RaisePropertyChanged(nameof(IsScanning));

		}

		private async void InternalStartScan()
		{
			try
			{
				// No service filter or device filter is passed, so every advertisement reaches
				// Adapter_DeviceAdvertised, where the filtering happens.
				await adapter.StartScanningForDevicesAsync(null, null, false, scanCancellationToken);
			}
			catch (Exception ex)
			{
				logger.LogError(ex);
			}
		}

		public async Task StopScan()
		{
			try
			{
				// Cancel throws ObjectDisposedException once the source has been disposed, for
				// example after Dispose. That case is only logged, and the adapter is still told
				// to stop.
				scanCancellationTokenSource?.Cancel();
			}
			catch (ObjectDisposedException)
			{
				logger.LogTrace("Object already disposed");
			}

			RaisePropertyChanged(nameof(IsScanning));

			await adapter.StopScanningForDevicesAsync();

		}

		/// <summary>
		/// Stopping first matters because Scan returns immediately while IsScanning is true. The
		/// sequence is stop, wait 100 ms, clear, wait 100 ms, scan, with the refresh indicator
		/// shown throughout.
		/// </summary>
		public async Task RefreshScan()
		{
			IsRefreshIndicationVisible = true;
			scanCancellationTokenSource = new CancellationTokenSource();

			await StopScan();
			await Task.Delay(TimeSpan.FromMilliseconds(100));

			ClearItems();
			await Task.Delay(TimeSpan.FromMilliseconds(100));

			await Scan();
			IsRefreshIndicationVisible = false;
		}


		public int IndexOfDeviceInfoViewModel(DeviceInfo deviceInfo)
		{
			// Matches by reference, not by serial. The index counts device rows only and skips
			// headers, so it differs from the position in DeviceInfoViewModels once headers exist.
			// It returns -1 when there is no match.
			return this.DeviceInfoViewModels.OfType<ScanDeviceViewModel>()
				.ToList()
				.FindIndex(itemVm => (itemVm.DeviceInfo) == deviceInfo); // Reference check
		}
		#endregion


		#region Item Manipulation

		public void ClearItems()
		{
			items.Clear();

			// Removing from the end keeps each raised index valid when it is raised. For example,
			// three rows produce Removed events for 2, then 1, then 0.
			for (int i = DeviceInfoViewModels.Count - 1; i >= 0; i--)
			{
				DeviceInfoViewModels.RemoveAt(i);

				if (app.Platform == PlatformType.IOS)
				{
					ItemUpdated?.Invoke(this, new PositionUpdatedEventArgs(i, PositionUpdatedEventArgs.ItemChange.Removed));
				}
			}

			ItemsUpdated?.Invoke(this, EventArgs.Empty);
			return;
		}


		public void RefreshItems(int displayedNumberOfItems)
		{
			// On iOS, raises Added for each index from displayedNumberOfItems up to items.Count -
			// 1. For example, 2 displayed with 4 items gives Added 2 and 3. items counts
			// containers, not rows.
			for (int i = displayedNumberOfItems; i < items.Count; i++)
			{
				if (app.Platform == PlatformType.IOS)
				{
					ItemUpdated?.Invoke(this, new PositionUpdatedEventArgs(i, PositionUpdatedEventArgs.ItemChange.Added));
				}
			}

			ItemsUpdated?.Invoke(this, EventArgs.Empty);
			return;
		}

		public bool InstalledNewFirmware()
		{
			// Consumes the REFRESH_SCAN navigation flag: NavigationData is cleared so the flag is
			// acted on only once. It returns false when there is no data or no such key.
			if (navigationManagerHelper.NavigationData != null &&
				navigationManagerHelper.NavigationData.TryGetValue("REFRESH_SCAN", out object refresh))
			{
				navigationManagerHelper.NavigationData = null;
				return (bool)refresh;
			}
			return false;

		}
		private void GroupScannedItems()
		{
			// OrderBy is stable, so devices of the same product keep their arrival order. For
			// example, product ids [2,1,2] become [1,2,2] and are laid out as header, device,
			// header, device, device: five rows.
			List<ScanDeviceViewModel> scanVM = DeviceInfoViewModels.OfType<ScanDeviceViewModel>().OrderBy(item => item.DeviceInfo.ProductInfo.Id).ToList();
			// The whole list is emptied first, back to front, with iOS Removed events, before the
			// grouped rows are added again.
			for (int i = DeviceInfoViewModels.Count - 1; i >= 0; i--)
			{
				if (app.Platform == PlatformType.IOS)
				{
					ItemUpdated?.Invoke(this, new PositionUpdatedEventArgs(i, PositionUpdatedEventArgs.ItemChange.Removed));
				}

				DeviceInfoViewModels.RemoveAt(i);
			}

			for (int i = 0; i < scanVM.Count; i++)
			{
				if (i == 0 || scanVM.Count == 1)
				{
					DeviceInfoViewModels.Add(new HeaderViewModel()
					{
						Header = scanVM[i].DeviceInfo.ProductInfo.ProductName
					});
					DeviceInfoViewModels.Add(scanVM[i]);
				}
				else if (i <= scanVM.Count - 1)
				{
					if (scanVM[i - 1].DeviceInfo.ProductInfo.Id != scanVM[i].DeviceInfo.ProductInfo.Id)
					{
						DeviceInfoViewModels.Add(new HeaderViewModel()
						{
							Header = scanVM[i].DeviceInfo.ProductInfo.ProductName
						});
						DeviceInfoViewModels.Add(scanVM[i]);
					}
					else DeviceInfoViewModels.Add(scanVM[i]);
				}
			}

			// On iOS, every index gets an Added then an Updated event, highest index first, so the
			// view picks up the new order and headers.
			for (int i = DeviceInfoViewModels.Count - 1; i >= 0; i--)
			{
				if (app.Platform == PlatformType.IOS)
				{
					ItemUpdated?.Invoke(this, new PositionUpdatedEventArgs(i, PositionUpdatedEventArgs.ItemChange.Added));
					ItemUpdated?.Invoke(this, new PositionUpdatedEventArgs(i, PositionUpdatedEventArgs.ItemChange.Updated));
				}
			}

			ItemsUpdated?.Invoke(this, EventArgs.Empty);
			return;
		}

		#endregion


		#region Cloud

		/// <summary>
		/// Returns true only when CloudLoginAsync completes. When offline it returns false without
		/// trying, and every exception is logged and mapped to false.
		/// </summary>
		public async Task<bool> IsUserVerifiedOnCloud(CancellationToken cancellationToken)
		{
			logger.LogInformation("Verify user credentials on cloud server");

			if (!eConnectApi.IsOnline)
			{
				logger.LogTrace("No access to internet");
				return false;
			}

			try
			{
				// The timeout source is linked to the caller's token through the registration.
				// Both are disposed on leaving the block, so a later cancel of the caller's token
				// no longer reaches them.
				using (CancellationTokenSource cts = new CancellationTokenSource(settingsService.Preferences.EConnectApiTimeout))
				{
					using (var ctr = cancellationToken.Register(() => cts.Cancel()))
					{
						var token = cts.Token;
						await this.userService.CloudLoginAsync(token);
						logger.LogInformation("Successfully logged in");
						return true;
					}
				}
			}
			catch (eConnectAPI.NoInternetAccessException)
			{
				logger.LogInformation("No intenet access");
			}
			catch (eConnectAPI.FailedRequestException)
			{
				logger.LogInformation("Reached server, Invalid user credential");
			}
			catch (HttpRequestException)
			{
				logger.LogInformation("No internet connection");
			}
			catch (Exception e)
			{
				logger.LogError(e, "failed to login");
			}

			return false;
		}

		private void OnDeviceInfoUpdated(DeviceInfo di)
		{
			// Uses the same serial lookup as DeviceInfoUpdated and raises Updated on every
			// platform, so the row reflects the new Synchronized state and message.
			int index = DeviceInfoViewModels.FindIndex((item) =>
			{
				if (item is ScanDeviceViewModel vm)
				{
					return vm.DeviceInfo.Serial == di.Serial;
				}
				return false;
			});

			if (index != -1)
			{
				ItemUpdated?.Invoke(this, new PositionUpdatedEventArgs(index, PositionUpdatedEventArgs.ItemChange.Updated));
			}
		}

		private void SetDeviceInfoSyncronized(DeviceInfo di, Synchronized synchronized, string errorMessage = "")
		{
			di.Synchronized = synchronized;
			// errorMessage is a localizer key, so callers pass keys such as NO_INTERNET_CONNECTION
			// rather than display text.
			di.ErrorMessage = localizer[errorMessage];
			OnDeviceInfoUpdated(di);
		}

		private Task DownloadPendingConfiguration(DeviceInfo deviceInfo, CancellationToken cancellationToken)
		{
			return CloudCall(deviceInfo, Task.Run(async () =>
			{
				// Devices without a pending configuration are skipped. Otherwise the fetched
				// configuration is stored in PendingConfigurationCache for later use.
				if (!deviceInfo.HasPendingConfiguration)
				{
					return;
				}


				var request = new eConnectAPI.GetDeviceConfigurationRequest(deviceInfo.ProductInfo.Id, deviceInfo.Serial);
				deviceInfo.PendingConfigurationCache = await this.eConnectApi.GetDeviceConfiguration(request, cancellationToken);
			}, cancellationToken));
		}

		private Task DownloadDeviceInfo(DeviceInfo deviceInfo, CancellationToken cancellationToken)
		{
			// The result lands in EConnectDeviceInformation through GetDeviceInfoFromCloud. The
			// final log line reports whether any data arrived.
			return CloudCall(deviceInfo, Task.Run(async () =>
			{
				logger.LogDebug($"Syncing device: {deviceInfo}");
				if (syncCancellationToken.IsCancellationRequested)
				{
					return;
				}
				await GetDeviceInfoFromCloud(deviceInfo, cancellationToken);
				logger.LogDebug($"Finished syncing: {deviceInfo}, has data: {deviceInfo.EConnectDeviceInformation != null}");
			}, cancellationToken));
		}

		/// <summary>
		/// Moves the device through its states: Pending, then waiting for the semaphore, then
		/// Failed for unsupported SL6 firmware or when offline, otherwise Active while the task is
		/// awaited and Successful afterwards. Each exception type maps to a localized key, and any
		/// other exception uses its message as the key.
		/// </summary>
		private async Task CloudCall(DeviceInfo deviceInfo, Task task)
		{
			try
			{
				SetDeviceInfoSyncronized(deviceInfo, Synchronized.Pending);
				if (downloadInfoSemaphore == null)
				{
					return;
				}
				await downloadInfoSemaphore.WaitAsync();

				// BLE is currently not available on Lynx II A 
				if (deviceInfo?.ProductInfo?.Id == Products.SL6.ID && deviceInfo.FirmwareVersion >= new Version(5, 0, 0))
				{
					deviceInfo.IsDisabled = true;
					SetDeviceInfoSyncronized(deviceInfo, Synchronized.Failed, "SL6_NOT_SUPPORTED");
					logger.LogTrace("SL6 device is not supported, LYNX II needs to be used");
					return;
				}


				// The flag is cleared on every call that passes the SL6 check, so it always
				// reflects the latest result.
				deviceInfo.IsDisabled = false;
				if (!eConnectApi.IsOnline)
				{
					SetDeviceInfoSyncronized(deviceInfo, Synchronized.Failed, "NO_INTERNET_CONNECTION");
					logger.LogTrace("No access to internet");
					return;
				}

				SetDeviceInfoSyncronized(deviceInfo, Synchronized.Active);
				await task;
				SetDeviceInfoSyncronized(deviceInfo, Synchronized.Successful);
			}
			catch (eConnectAPI.NoInternetAccessException)
			{
				SetDeviceInfoSyncronized(deviceInfo, Synchronized.Failed, "NO_INTERNET_CONNECTION");
				logger.LogTrace("No internet access");
			}
			catch (eConnectAPI.NotLoggedInException e)
			{
				logger.LogDebug(e, "Not logged in");
				SetDeviceInfoSyncronized(deviceInfo, Synchronized.Failed, "DEVICE_IS_NOT_LOGGED_IN");
			}
			catch (eConnectAPI.HttpResponseException e)
			{
				logger.LogTrace(e, "DownloadDeviceInfo");
				SetDeviceInfoSyncronized(deviceInfo, Synchronized.Failed, "COULD_NOT_FETCH_DEVICE_INFO");
			}
			catch (eConnectAPI.FailedRequestException e)
			{
				logger.LogTrace(e, "DownloadDeviceInfo");
				SetDeviceInfoSyncronized(deviceInfo, Synchronized.Failed, "COULD_NOT_FETCH_DEVICE_INFO");
			}
			catch (HttpRequestException)
			{
				logger.LogInformation("No internet connection");
				SetDeviceInfoSyncronized(deviceInfo, Synchronized.Failed, "NO_INTERNET_CONNECTION");
			}
			catch (UnknownProductIdException e)
			{
				logger.LogDebug("Found Product id, but it is suppressed: " + e.Message);
				SetDeviceInfoSyncronized(deviceInfo, Synchronized.Failed, "DEVICE_ID_IS_NOT_AVAILABLE");
			}
			catch (Exception e)
			{
				logger.LogError(e);
				SetDeviceInfoSyncronized(deviceInfo, Synchronized.Failed, e.Message);
			}
			finally
			{
				// Runs on the early returns too; ?. covers the case where Dispose has already set
				// the semaphore to null.
				downloadInfoSemaphore?.Release();
			}

		}

		private async Task GetDeviceInfoFromCloud(DeviceInfo deviceInfo, CancellationToken cancellationToken)
		{
			// Rejects a null device explicitly. CloudCall catches this through its general
			// Exception branch.
			if (deviceInfo == null)
			{
				throw new NullReferenceException("deviceInfo is null");
			}

			// The request is cancelled when either the EConnectApiTimeout preference elapses or
			// the caller's token is cancelled.
			using (CancellationTokenSource cts = new CancellationTokenSource(settingsService.Preferences.EConnectApiTimeout))
			{
				using (var ctr = cancellationToken.Register(() => cts.Cancel()))
				{
					var token = cts.Token;
					var request = new eConnectAPI.GetDeviceInformationRequest(deviceInfo.ProductInfo.Id, deviceInfo.Serial);
					var response = await this.eConnectApi.GetDeviceInformation(request, token);
					deviceInfo.EConnectDeviceInformation = response;
				}
			}
		}

		#endregion

		#region Dispose

		/// <summary>
		/// Cancels downloads and scanning without disposing the sources, so a later Scan can still
		/// dispose and replace them.
		/// </summary>
		protected override void OnStopping()
		{
			base.OnStopping();
			syncCancellationTokenSource.Cancel();
			scanCancellationTokenSource.Cancel();
		}

		/// <summary>
		/// Unhooks every handler hooked in OnPrepare, disposes the semaphores, token sources and
		/// messenger subscription, and nulls downloadInfoSemaphore so CloudCall returns early
		/// afterwards. It finally stops the adapter scan. InitViewModel rebuilds these disposed
		/// objects.
		/// </summary>
		protected async override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			adapter.DeviceAdvertised -= Adapter_DeviceAdvertised;
			adapter.ScanTimeoutElapsed -= Adapter_ScanTimeoutElapsed;

			usbCom.OnUSBUnplugged -= UsbCom_OnUSBUnplugged;

			addItemSemaphore.Dispose();
			downloadInfoSemaphore?.Dispose();
			downloadInfoSemaphore = null;
			syncCancellationTokenSource.Dispose();
			scanCancellationTokenSource.Dispose();
			deviceInfoUpdatedSubscriptionToken?.Dispose();
			deviceInfoUpdatedSubscriptionToken = null;

			await adapter.StopScanningForDevicesAsync();
		}
		#endregion

		/// <summary>
		/// Pairs the advertisement data with the DeviceInfo built from it. DeviceInfo is null when
		/// FromBleAdvertisement returned null.
		/// </summary>
		private class DeviceContainer
		{
			public BleDeviceInfo BLEDeviceInfo;
			public DeviceInfo DeviceInfo;
		}
	}
}
