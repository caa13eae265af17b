/*
 * Runs the screen that waits for a device on USB before firmware work. InitializeFirmwareUpdate
 * leaves any current product scope, then subscribes to the USB events and initializes the USB
 * link. A connected event enters a product scope for that device, calls OnUSBConnected and stops
 * listening for device events; an unplug disconnects and pushes the splash screen. Dispose
 * detaches both handlers, leaves the product scope and disposes the child FirmwareUpdateViewModel.
 * The disposedValue flag is shared between setup and Dispose.
 */
using Microsoft.Extensions.Logging;
using ValviMex.Localization;
using ValviMex.Logging.AppCenter;
using ValviMex.MessengerHub;
using AlvoRia.Messages;
using AlvoRia.Models.Products;
using AlvoRia.Services.App;
using AlvoRia.Services.DeviceFirmware.USBDevice;
using AlvoRia.Services.Products;
using AlvoRia.Services.USB;
using System;

namespace AlvoRia.ViewModels.DeviceFirmware
{
    public class FirmwareUpdateRootViewModel : ViewModel
    {
        #region Fields
        private string instructions;

        private readonly IServiceStarter serviceStarter;
        private readonly IProductService productService;
        private readonly IApp app;
        private readonly ILocalizer localizer;
        private readonly IUSBCom usbCom;
        private readonly IMessengerHub messengerHub;
        private readonly ILogger logger;
        /// <summary>
        /// Reset to false by InitUSBCom, so a view model that is set up again is torn down again on
        /// its next Dispose.
        /// </summary>
        private bool disposedValue;

        #endregion Fields

        /// <summary>
        /// Public field invoked once a device reports Connected; null is allowed and skipped.
        /// </summary>
        public Action OnUSBConnected;

        #region Properties

        public string Instructions
        {
            get => instructions;
            set => SetProperty(ref instructions, value);
        }

        /// <summary>
        /// Assigned from outside; Dispose disposes it when it is set.
        /// </summary>
        public FirmwareUpdateViewModel FirmwareUpdateViewModel { get; set; }

        public string ButtonText => localizer["CLOSE"];

        #endregion Properties

        #region Constructors

        public FirmwareUpdateRootViewModel(IApp app,
                                       ILocalizer localizer,
                                       IServiceStarter serviceStarter,
                                       IProductService productService,
                                       IUSBCom usbCom,
                                       IMessengerHub messengerHub,
                                       ILogger logger)
        {
            this.serviceStarter = serviceStarter;
            this.productService = productService;
            this.app = app;
            this.localizer = localizer;
            this.usbCom = usbCom;
            this.messengerHub = messengerHub;
            this.logger = logger;
        }

        #endregion Constructors

        #region Methods

        #region Firmware Update

        public void InitializeFirmwareUpdate()
        {
            try
            {
                // A failure here is logged and not rethrown, so USB setup runs even when no scope
                // could be left.
                app.IocManager.LeaveProductScope();
            }
            catch (Exception e)
            {
                logger.LogError(e);
            }

            InitUSBCom();
        }

        #endregion Firmware Update

        #region USB

        private void InitUSBCom()
        {
            usbCom.USBDeviceEvent += UsbCom_USBDeviceEvent;
            usbCom.OnUSBUnplugged += UsbCom_OnUSBUnplugged;
            // Handlers are attached before Initialize so an event raised during initialization is
            // not missed.
            usbCom.Initialize();
            disposedValue = false;
        }

        #endregion USB

        #region ViewModel

        protected override void OnPrepare()
        {
            // Services are started before the localized title and instructions are set.
            serviceStarter.StartServices();

            Title = localizer["USB_DEVICE_TOOLBAR_TITLE"];
            Instructions = localizer["USB_INSTRUCTIONS"];
        }

        private void UsbCom_OnUSBUnplugged(object sender, EventArgs e)
        {
            usbCom.Disconnect();
            // Any unplug ends the flow: the link is closed and the splash screen is pushed with
            // the source disposed.
            messengerHub.PublishAsync(this, new PushViewModelMessage(typeof(SplashViewModel), PushSettings.DisposeSource));
        }

        private void UsbCom_USBDeviceEvent(object sender, USBFWUArgs e)
        {
            if (e.Status == USBFWUArgs.StatusType.Connected)
            {
                // The product is looked up by the id the device reports, and the scope is entered
                // with USBCom as the connection type.
                var productInfo = productService.GetDeviceProductInfoForId(e.ProductId);
                app.EnterProductScope(new DeviceInfo(productInfo), typeof(USBCom));

                OnUSBConnected?.Invoke();
                // Removed after the first Connected event, so later device events no longer enter
                // a scope or call OnUSBConnected.
                usbCom.USBDeviceEvent -= UsbCom_USBDeviceEvent;
            }
        }

        public void Disconnect()
        {
            usbCom.Disconnect();
        }

        #endregion ViewModel

        #region Dispose

        /// <summary>
        /// base.Dispose runs first; the rest runs only once per setup, because the flag is set
        /// before the child view model is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (!disposedValue)
            {
                usbCom.USBDeviceEvent -= UsbCom_USBDeviceEvent;
                usbCom.OnUSBUnplugged -= UsbCom_OnUSBUnplugged;

                // Not wrapped here, unlike in InitializeFirmwareUpdate, so an exception from it
                // leaves the flag unset and skips disposing the child.
                app.IocManager.LeaveProductScope();

                disposedValue = true;
                FirmwareUpdateViewModel?.Dispose();
            }
        }

        #endregion Dispose

        #endregion Methods
    }
}
