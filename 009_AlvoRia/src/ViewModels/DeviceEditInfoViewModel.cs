/*
 * Lets the user edit a unit's address, note, phone number and owning company, then sends the
 * changes to the cloud through a change-log cache. OnPrepare copies the device info into bindable
 * properties and builds the company picker list. SaveButtonClicked writes the edited values back
 * into the device's eConnect information and starts the upload. For a non-demo device, the upload
 * queues a patch request and, when the location can be read, a coordinates request, then commits
 * both; demo devices only update the local telephone device info. When the upload finishes without
 * an error, a device-info-updated message is published and the screen is popped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;

using ValviMex.eConnect.MobileClientApi;
using ValviMex.Localization;
using ValviMex.Logging.AppCenter;
using ValviMex.MessengerHub;
using AlvoRia.ComInterfaces;
using AlvoRia.Localization.Constants;
using AlvoRia.Models.Products;
using AlvoRia.Services.DeviceConnection;
using AlvoRia.Services.Companies;
using AlvoRia.Services.Settings;
using AlvoRia.Services.DeviceConfiguration;
using AlvoRia.Services.DeviceFeatures;
using AlvoRia.Services.ModeHandler;
using System.Drawing;

using AlvoRia.Messages;
using Xamarin.Essentials.Interfaces;
using Xamarin.Essentials;
using DeviceInfo = AlvoRia.Models.Products.DeviceInfo;

namespace AlvoRia.ViewModels
{
    /// <summary>
    /// The features list reads this attribute to get the localized title, the description and the
    /// icon it shows for this screen.
    /// </summary>
    [ViewModelPresentation(PrimaryTextKey = LocalizationKeys.EDIT_UNIT_INFO, SubTextKey = LocalizationKeys.EDIT_UNIT_INFO_DESCRIPTION, Image = "ic_feature_edit_info")]
    public class DeviceEditInfoViewModel : ViewModel
    {
        #region Fields
        private string phoneNumber;
        private string address;
        private string description;
        private bool isDemoDevice;

        /// <summary>
        /// Backing field of CurrentCompany; writing it directly skips SetProperty.
        /// </summary>
        public Company currentCompany;
        /// <summary>
        /// Source for the company picker, filled once in OnPrepare with the starting company first.
        /// </summary>
        public List<Company> Companies;
        /// <summary>
        /// The company the device had when the screen opened; it is always the first entry of
        /// Companies.
        /// </summary>
        private Company initialCompany;

        DeviceInfo deviceInfo;

        private ILocalizer localizer;
        private IMessengerHub messengerHub;
        private IEConnectMobileClientApi eConnectApi;
        private IChangeLogFileSystemCache changeLogFileSystemCache;

        private ISettingsService settingsService;
        private IUserDialogs userDialogs;
        ILogger logger;

        private ICompaniesService companiesService;




        IGeolocation geoLocation;

        /// <summary>
        /// Cancelled in OnStopping and disposed in Dispose.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        private CancellationToken cancellationToken;
        #endregion

        #region Properties
        public string PhoneNumber
        {
            get => phoneNumber;
            set => SetProperty(ref phoneNumber, value);
        }
        public string Address
        {
            get => address;
            set => SetProperty(ref address, value);
        }
        public string Description
        {
            get => description;
            set => SetProperty(ref description, value);
        }

        public bool IsDemoDevice
        {
            get => isDemoDevice;
            set => SetProperty(ref isDemoDevice, value);
        }

        public Company CurrentCompany
        {
            get => currentCompany;
            set => SetProperty(ref currentCompany, value);
        }

        public string Title => localizer[LocalizationKeys.EDIT_UNIT_INFO];
        #endregion


        /// <summary>
        /// True only for telephone devices, the only kind whose phone number OnPrepare copies into
        /// PhoneNumber.
        /// </summary>
        public bool IsTelephoneDevice => deviceInfo is TelephoneDeviceInfo;

        public DeviceEditInfoViewModel(IProduct device, ILocalizer localizer, IMessengerHub messengerHub,
                                       IEConnectMobileClientApi eConnectApi,
                                       IChangeLogFileSystemCache changeLogFileSystemCache, ISettingsService settingsService,
                                       IUserDialogs userDialogs, ILogger logger, ICompaniesService companiesService, IGeolocation geoLocation)
        {
            // Only the device info is kept from the product, and every later read and write goes
            // through it.
            this.deviceInfo = device.DeviceInfo;

            this.localizer = localizer;
            this.messengerHub = messengerHub;

            this.eConnectApi = eConnectApi;
            this.changeLogFileSystemCache = changeLogFileSystemCache;
            this.settingsService = settingsService;
            this.logger = logger;
            this.userDialogs = userDialogs;

            this.companiesService = companiesService;
            this.geoLocation = geoLocation;

            Companies = new List<Company>();

            cancellationTokenSource = new CancellationTokenSource();
            cancellationToken = cancellationTokenSource.Token;
        }

        protected override void OnPrepare()
        {
            Address = deviceInfo.Address;
            Description = deviceInfo.Note;
            IsDemoDevice = deviceInfo.IsDemoDevice;

            // The eConnect information must already be set when the screen is prepared, because
            // its current company is read here and that company's Id is used below.
            initialCompany = deviceInfo.EConnectDeviceInformation.CurrentCompany;
            CurrentCompany = initialCompany;

            if (deviceInfo is TelephoneDeviceInfo)
            {
                var telephoneDeviceInfo = deviceInfo as TelephoneDeviceInfo;
                PhoneNumber = telephoneDeviceInfo.PhoneNumber;
            }


            Companies.Add(initialCompany);
            // The other companies follow in the service's order, and any company with the same Id
            // as the initial one is skipped so it is not listed twice. Example: service Ids 1, 2,
            // 3 with initial company 2 give the list 2, 1, 3.
            Companies.AddRange(companiesService.Companies.Where(c => c.Id != initialCompany.Id));
        }

        public void SaveButtonClicked()
        {
            // The edits are written into the eConnect information before UploadUnitInfoToCloud
            // checks the owner, so they stay in memory even if the upload then stops at that
            // check.
            deviceInfo.EConnectDeviceInformation.Note = Description;
            deviceInfo.EConnectDeviceInformation.PhoneNumber = PhoneNumber;
            // The address text replaces only the first address line, and the other address parts
            // are kept.
            deviceInfo.EConnectDeviceInformation.Address.AddressLine1 = Address;
            deviceInfo.EConnectDeviceInformation.CurrentCompany = CurrentCompany;
            // Not awaited; any failure after the owner check is reported by an alert inside the
            // upload itself.
            UploadUnitInfoToCloud();
        }


        private async void UploadUnitInfoToCloud()
        {
            // A company whose Id equals Company.NullId counts as no owner: the user is told to
            // pick one, and nothing is queued or published.
            if (CurrentCompany.Id == Company.NullId)
            {
                await userDialogs.AlertAsync(localizer[LocalizationKeys.MUST_SELECT_OWNER_COMPANY_DESCRIPTION],
                                            localizer[LocalizationKeys.MUST_SELECT_OWNER_COMPANY_TITLE],
                                            localizer[LocalizationKeys.OK]);
                return;
            }


            try
            {
                if (!IsDemoDevice)
                {
                    // The loading indicator stays up until the using block ends, which is after
                    // the location lookup returns and the queue is committed.
                    using (userDialogs.Loading())
                    {
                        // The request is keyed by product Id, serial and IMEI, and its unit fields
                        // are copied from the eConnect information that SaveButtonClicked has just
                        // written.
                        PatchDeviceInformationRequest request = new PatchDeviceInformationRequest(deviceInfo.ProductInfo.Id, deviceInfo.Serial, deviceInfo.IMEINumber);

                        request.Unit.Address = deviceInfo.EConnectDeviceInformation.Address;
                        request.Unit.CompanyId = deviceInfo.EConnectDeviceInformation.CompanyId;
                        request.Unit.PhoneNumber = deviceInfo.EConnectDeviceInformation.PhoneNumber;
                        request.Unit.Note = deviceInfo.EConnectDeviceInformation.Note;

                        // The firmware major and minor versions and the hardware major version go
                        // with every patch.
                        request.Unit.SoftwareVersionMajor = deviceInfo.FirmwareVersion.Major;
                        request.Unit.SoftwareVersionMinor = deviceInfo.FirmwareVersion.Minor;
                        request.Unit.HardwareVersion = deviceInfo.HardwareVersion.Major;
                        // The unit info is pushed, then the coordinates, then both are committed
                        // together. If location access is denied or disabled, only the coordinates
                        // are left out and the unit info is still committed.
                        changeLogFileSystemCache.Push(request);
                        await SetDeviceCoordinatesOnCloud(deviceInfo);
                        changeLogFileSystemCache.Commit();
                    }
                }
                else
                {
                    // Demo devices are cast to TelephoneDeviceInfo and updated only locally, so no
                    // request is queued for them.
                    var telephoneDeviceInfo = (TelephoneDeviceInfo)deviceInfo;
                    telephoneDeviceInfo.Address = Address;
                    telephoneDeviceInfo.Note = Description;
                    telephoneDeviceInfo.PhoneNumber = PhoneNumber;
                }

                // Published on both paths so that subscribers such as the features screen refresh,
                // and the pop message then closes this screen.
                messengerHub.PublishAsync(this, new DeviceInfoUpdatedMessage(deviceInfo));
                messengerHub.PublishAsync(this, new PopViewModelMessage());
            }
            catch (Exception ex)
            {
                // Failures from building the request, pushing to the cache or committing are
                // logged and shown with the exception message, and the screen stays open.
                logger.LogError(ex);
                await userDialogs.AlertAsync(localizer[LocalizationKeys.FAILED_TO_UPLOAD], ex.Message, localizer[LocalizationKeys.OK]);
            }

        }


        /// <summary>
        /// Reads the current location and pushes a coordinates request onto the cache; it never
        /// commits, because the caller commits after it returns.
        /// </summary>
        private async Task SetDeviceCoordinatesOnCloud(DeviceInfo deviceInfo)
        {
            using (var cts = new CancellationTokenSource(settingsService.Preferences.EConnectApiTimeout))
            {
                var cancellationToken = cts.Token;

                Xamarin.Essentials.Location locationResponse;
                try
                {
                    // The lookup uses default accuracy and gives up after two seconds.
                    locationResponse = await geoLocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Default, TimeSpan.FromSeconds(2)));
                }
                catch (Exception ex) when (ex is PermissionException || ex is FeatureNotEnabledException)
                {
                    // A missing permission or disabled location drops only the coordinates; any
                    // other exception propagates to the caller's catch.
                    logger.LogError(ex);
                    return;
                }

                // A null location also leaves the coordinates out.
                if (locationResponse is null)
                    return;

                // With a reported accuracy, that value is sent and the status is GPS; without one,
                // 100 is sent and the status is NotResolved. Example: Accuracy 12.5 sends 12.5
                // with GPS, and a null Accuracy sends 100 with NotResolved.
                var accuracy = locationResponse.Accuracy ?? 100;
                var status = locationResponse.Accuracy != null ? GeocodeStatus.GPS : GeocodeStatus.NotResolved;

                // In this request's arguments, longitude comes before latitude.
                var request = new SetDeviceCoordinatesRequest(deviceInfo.ProductInfo.Id, deviceInfo.Serial, locationResponse.Longitude, locationResponse.Latitude, accuracy, status);

                changeLogFileSystemCache.Push(request);
            }
        }


        protected override void OnStopping()
        {
            cancellationTokenSource.Cancel();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Releases the token source created in the constructor, after the base cleanup has
            // run.
            cancellationTokenSource?.Dispose();
        }

    }

}
