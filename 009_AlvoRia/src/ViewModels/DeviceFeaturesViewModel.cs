/*
 * Builds the feature menu for a connected product and handles leaving it. Each feature declaration
 * in the config becomes a DeviceFeatureItemViewModel. The item's texts and icon come from the
 * target view model's ViewModelPresentation attribute, and its corner icons come from the config's
 * feature tags. Selecting an item publishes a push message for its view model; the sound file and
 * firmware screens also get a config object. A device-info-updated message makes this view model
 * raise refresh events for the attributes and for each feature position. Popping the screen exits
 * login mode, closes the connections and leaves the product scope.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using ValviMex.Localization;
using ValviMex.Logging.AppCenter;
using ValviMex.MessengerHub;
using AlvoRia.ComInterfaces;
using AlvoRia.Extensions;
using AlvoRia.Localization.Constants;
using AlvoRia.Messages;
using AlvoRia.Models.Controls.List;
using AlvoRia.Models.DeviceFeatures;
using AlvoRia.Models.Products;
using AlvoRia.Services.App;
using AlvoRia.Services.DeviceConnection;
using AlvoRia.Services.DeviceFeatures;
using AlvoRia.Services.ModeHandler;
using AlvoRia.Services.USB;
using AlvoRia.ViewModels.DeviceFeatures;
using AlvoRia.ViewModels.DeviceSoundFiles;

namespace AlvoRia.ViewModels
{
    /// <summary>
    /// One tile in the feature list. OnFeatureSelected, which is assigned as OnClick, acts only
    /// when it receives one of these items.
    /// </summary>
    public class DeviceFeatureItemViewModel : ViewModel, IClickable
    {
        public IProduct Device { get; set; }
        public DeviceFeatureTags FeatureTags { get; set; }

        public string Tag { get; set; }
        public string PrimaryText { get; set; }
        public string SubText { get; set; }
        public string Image { get; set; }
        /// <summary>
        /// Each corner icon is computed again on every read from the tags and the current device;
        /// with no tags, or no tag type for that corner, the icon is null.
        /// </summary>
        public string TopLeftIcon => GetImageTagResourceId(FeatureTags?.TopLeftTagType(Device));
        public string TopRightIcon => GetImageTagResourceId(FeatureTags?.TopRightTagType(Device));
        public string BottomLeftIcon => GetImageTagResourceId(FeatureTags?.BottomLeftTagType(Device));
        public string BottomRightIcon => GetImageTagResourceId(FeatureTags?.BottomRightTagType(Device));
        public bool Enabled { get; set; }
        public bool Visible { get; set; }
        public Color BackgroundColor { get; set; }
        public Type ViewModelToEnter { get; set; }
        public Action<object> OnClick { get; set; }

        /// <summary>
        /// Turns a tag type into its display key, which serves as the image resource id; null stays
        /// null.
        /// </summary>
        private string GetImageTagResourceId(DeviceFeatureTagType? featureTagType)
        {
            if (featureTagType is null)
                return null;

            return featureTagType.Value.GetDisplayKey();
        }

    }

    public class DeviceFeaturesViewModel : ViewModel
    {
        private IComIf comIf;
        private IDeviceConnectionService deviceConnection;
        private ILoginModeService loginModeHandler;

        private IProduct device;

        private DeviceFeaturesConfig config;
        private ILocalizer localizer;
        private IMessengerHub messengerHub;
        ILogger logger;
        private IApp app;
        private IUSBCom usbCom;
        private IUserDialogs userDialogs;


        public event EventHandler<PositionUpdatedEventArgs> FeaturesItemsUpdated;
        public event EventHandler DeviceAttributesItemsUpdated;

        private SubscriptionToken deviceInfoUpdatedSubscriptionToken;

        /// <summary>
        /// The declarations are projected again on every read, so each access builds new item view
        /// models, in declaration order.
        /// </summary>
        public IEnumerable<DeviceFeatureItemViewModel> Features => config.FeatureDeclarations.Select(CreateDeviceFeatureItemViewModel);

        public DeviceInfosViewModel DeviceInfosViewModel { get; }

        public string DisconnectButtonLabel => localizer[LocalizationKeys.DISCONNECT];



        public DeviceFeaturesViewModel(IMessengerHub messengerHub, IProduct device, DeviceFeaturesConfig config,
                                       IComIf comIf, IDeviceConnectionService deviceConnection, ILoginModeService loginModeHandler,
                                       ILocalizer localizer, IApp app, ILogger logger, IUSBCom usbCom, IUserDialogs userDialogs)
        {
            this.comIf = comIf;
            this.device = device;
            this.deviceConnection = deviceConnection;
            this.loginModeHandler = loginModeHandler;
            this.config = config;
            this.localizer = localizer;
            this.messengerHub = messengerHub;
            this.logger = logger;
            this.app = app;
            this.usbCom = usbCom;
            this.userDialogs = userDialogs;

            // The token is kept so that OnPop can dispose the subscription.
            deviceInfoUpdatedSubscriptionToken = messengerHub.Subscribe<DeviceInfoUpdatedMessage>(OnDeviceInfoUpdatedMessageReceived);

            DeviceInfosViewModel = new DeviceInfosViewModel(device.DeviceInfo, localizer);
        }

        protected override void OnPrepare()
        {
            // The product name becomes the screen title.
            Title = device.DeviceInfo.ProductInfo.Name;


            // The device's crash-info properties are logged once, as a dictionary, each time the
            // screen is prepared.
            var info = device.DeviceInfo.GetCrashInfoProperties();

            logger.LogInformation("Device info", info.ToDictionary(x => x.Key, x => x.Value));
        }

        private DeviceFeatureItemViewModel CreateDeviceFeatureItemViewModel(DeviceFeatureDeclaration deviceFeatureDeclaration)
        {
            // A declared view model type without ViewModelPresentationAttribute throws
            // MissingAttributeException, so every feature type in the config must carry that
            // attribute.
            var attribute = deviceFeatureDeclaration.VmType.GetCustomAttribute<ViewModelPresentationAttribute>() ?? throw new MissingAttributeException<ViewModelPresentationAttribute>(deviceFeatureDeclaration.VmType);
            // The tags are taken from the first FeatureTags entry whose key is the same view model
            // type, or are null when no entry matches.
            var tags = config.FeatureTags.Where(x => x.Key == deviceFeatureDeclaration.VmType).Select(x => x.Value).FirstOrDefault();

            // The primary text key also becomes the item's Tag, which OnFeatureSelected logs;
            // PrimaryText and SubText are the localized texts for the attribute's keys.
            var result = new DeviceFeatureItemViewModel()
            {
                Device = device,
                FeatureTags = tags,

                Tag = attribute.PrimaryTextKey,
                Image = attribute.Image,
                PrimaryText = localizer[attribute.PrimaryTextKey],
                SubText = localizer[attribute.SubTextKey],

                ViewModelToEnter = deviceFeatureDeclaration.VmType,
                Enabled = deviceFeatureDeclaration.Enabled,
                OnClick = OnFeatureSelected

            };


            return result;
        }

        public void OnFeatureSelected(object clickedItem)
        {
            // Anything other than a DeviceFeatureItemViewModel is ignored, and so is an item with
            // no view model to enter.
            if (clickedItem is DeviceFeatureItemViewModel item)
            {
                logger.LogInformation("Enter device feature", new { item.Tag });

                if (item.ViewModelToEnter != null)
                {
                    // The sound file and firmware screens need a config built from the product
                    // info; every other feature is pushed with a null config.
                    if (item.ViewModelToEnter == typeof(DeviceSoundFileViewModel))
                    {
                        messengerHub.PublishAsync(this, new PushViewModelMessage(item.ViewModelToEnter, PushSettings.None, DeviceSoundFileViewModel.Config.Create(false, device.DeviceInfo.ProductInfo.Name)));
                    }
                    else if (item.ViewModelToEnter == typeof(DeviceFirmware.DeviceFirmwareViewModel))
                    {
                        // The firmware config is given the firmware name and SupportBleBootloader,
                        // along with two false flags.
                        messengerHub.PublishAsync(this, new PushViewModelMessage(item.ViewModelToEnter, PushSettings.None, DeviceFirmware.DeviceFirmwareViewModel.Config.Create(false, device.DeviceInfo.ProductInfo.DeviceFirmwareName, device.DeviceInfo.SupportBleBootloader, false)));
                    }
                    else
                    {
                        messengerHub.PublishAsync(this, new PushViewModelMessage(item.ViewModelToEnter, PushSettings.None, null));
                    }
                }
            }
        }

        public void OnDisconnectedButtonClicked()
        {
            // Pops the navigation stack back to RootViewModel.
            messengerHub.PublishAsync(this, new PopViewModelMessage(typeof(RootViewModel)));
        }

        private void OnDeviceInfoUpdatedMessageReceived(object sender, DeviceInfoUpdatedMessage message)
        {
            // The attributes refresh is raised first, then one Updated notice for each feature
            // position from 0 up to the number of declarations minus one. Example: with 4
            // declarations, positions 0 to 3 are raised.
            DeviceAttributesItemsUpdated?.Invoke(this, EventArgs.Empty);
            for (int position = 0; position < Features.Count(); position++)
            {
                FeaturesItemsUpdated?.Invoke(this, new PositionUpdatedEventArgs(position, PositionUpdatedEventArgs.ItemChange.Updated));
            }
        }

        protected override async void OnPop()
        {
            // Teardown order: the device reference is dropped and the subscription is disposed,
            // login mode is exited before the device connection and comIf are disconnected, and
            // the product scope is left last.
            device = null;
            deviceInfoUpdatedSubscriptionToken.Dispose();
            await loginModeHandler.ExitLoginMode();
            deviceConnection.Disconnect();
            comIf.Disconnect();
            comIf = null;
            app.IocManager.LeaveProductScope();
        }
    }
}
