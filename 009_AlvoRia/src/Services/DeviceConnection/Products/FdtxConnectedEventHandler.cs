/*
 * Declares the ordered connection steps shared by the FDT4, FDT5 and FDT7 products and their
 * Octans variants. Each step is a name, a flag and an async action that takes the cancellation
 * token. The steps make the device identify itself, read the firmware version into the device
 * info, read the sound index version, initialize the configuration service, settle the main
 * operation mode and finally read the node id for that mode. The last step depends on the
 * operation mode step before it, so the two must keep their order. base.DeclareEvents is not
 * invoked, so only the steps added here go into the builder.
 */
using System;
using Microsoft.Extensions.Logging;
using ValviMex.eConnect.MobileClientApi;
using AlvoRia.ComInterfaces;
using AlvoRia.Models.Products;
using AlvoRia.Products;
using AlvoRia.Products.Configuration;
using AlvoRia.Products.Data;
using AlvoRia.Services.DeviceConfiguration;
using AlvoRia.Services.DeviceSoundIndexFileSystem;
using AlvoRia.Services.ModeHandler;
using AlvoRia.Services.Settings;

namespace AlvoRia.Services.DeviceConnection.Products
{
    /// <summary>
    /// Implements device connected logic for FDT4, FDT5 and FDT7
    /// </summary>
    [ContextResolution(typeof(IDeviceConnectedEventHandler), typeof(AlvoRia.Products.FDT4))]
    [ContextResolution(typeof(IDeviceConnectedEventHandler), typeof(AlvoRia.Products.FDT5))]
    [ContextResolution(typeof(IDeviceConnectedEventHandler), typeof(AlvoRia.Products.FDT7))]
    [ContextResolution(typeof(IDeviceConnectedEventHandler), typeof(AlvoRia.Products.FDT4Octans))]
    [ContextResolution(typeof(IDeviceConnectedEventHandler), typeof(AlvoRia.Products.FDT5Octans))]
    [ContextResolution(typeof(IDeviceConnectedEventHandler), typeof(AlvoRia.Products.FDT7Octans))]
    public class FdtxConnectedEventHandler : ConnectionTaskHandler
    {
        private IDeviceSoundIndexService soundIndexService;
        private IDeviceConfigurationService configurationService;
        /// <summary>
        /// Holds the constructor's configurationHandler argument cast to its concrete type, which
        /// gives access to SetMainOperationMode and the CAN and SPC node id parameters.
        /// </summary>
        private FDTxConfigurationHandler fdtxConfigurationHandler;

        /// <summary>
        /// Constructor for <see cref="FdtxConnectedEventHandler"/>
        /// </summary>
        public FdtxConnectedEventHandler(IDeviceSoundIndexService soundIndexService,
            IDeviceConfigurationService configurationService, AlvoRia.ComInterfaces.IComIf comIf, IConfigModeService modeHandler,
            IProduct device, ISettingsService settingsService, IEConnectMobileClientApi eConnectApi, ILogger logger, ConfigurationHandler configurationHandler)
            : base(comIf, modeHandler, device, settingsService, eConnectApi, logger, configurationHandler)
        {
            this.configurationService = configurationService;
            this.soundIndexService = soundIndexService;
            // Throws InvalidCastException during construction when the resolved handler is not an
            // FDTxConfigurationHandler.
            this.fdtxConfigurationHandler = (FDTxConfigurationHandler)configurationHandler;
        }

        /// <inheritdoc />
        protected override void DeclareEvents(ConnectionTaskHandler.EventBuilder eventBuilder)
        {
                eventBuilder
                    .Add("INDICATING_CONNECTION_ON_DEVICE", true, async (token) =>
                    {
                        // Sends the identify-self command before anything is read from the device;
                        // its response is not inspected.
                        await this.ComIf.SendReceive(FDT5Commands.IdentifySelf(), token);
                    })
                    .Add("GETTING_SOFTWARE_VERSION", true, async token =>
                    {
                        var fwCommand = FDT5Commands.ReadExtendedSoftwareVersion();
                        await this.ComIf.SendReceive(fwCommand, token);

                        var swr = fwCommand.Response as SwInfoResponse;

                        device.DeviceInfo.FirmwareVersion = swr.SwVersion;
                    })
                    .Add("GETTING_SOUND_INDEX", false, async token =>
                    {
                        await soundIndexService.ReadSoundIndexVersionFromDevice(token);
                    })

                    .Add("INIT_CONFIG", false, async token =>
                    {
                        await configurationService.InitializeAsync();
                    })
                    .Add("GET_OPERATION_MODE", true, async token =>
                    {
                        // Must complete before the next step, which reads deviceInfo.OperationMode
                        // to decide which node id parameter to fetch.
                        await fdtxConfigurationHandler.SetMainOperationMode(token);
                    })
                    .Add("GETTING_SOFTWARE_VERSION", true, async token =>
                    {
                        // The cast throws InvalidCastException if the device info is not an
                        // FDTxDeviceInfo.
                        var deviceInfo = (FDTxDeviceInfo)this.device.DeviceInfo;
                        // CanOpen reads the CAN node id parameter and Spc reads the SPC one, and
                        // the parameter's ListText becomes NodeId. Unknown clears NodeId to an
                        // empty string, and any other value leaves it untouched.
                        switch (deviceInfo.OperationMode)
                        {
                            case FDTxConfigurationHandler.OperationModeType.CanOpen:
                            {
                                var nodeId = fdtxConfigurationHandler.CanNodeId;
                                // The parameter is read from the device into the same object
                                // before its ListText is taken, so NodeId reflects the freshly
                                // read value.
                                await fdtxConfigurationHandler.ReadParameter(nodeId, token, false);
                                deviceInfo.NodeId = nodeId.ListText;
                                break;
                            }
                            case FDTxConfigurationHandler.OperationModeType.Spc:
                            {
                                var nodeId = fdtxConfigurationHandler.SpcNodeId;
                                await fdtxConfigurationHandler.ReadParameter(nodeId, token, false);
                                deviceInfo.NodeId = nodeId.ListText;
                                break;
                            }
                            case FDTxConfigurationHandler.OperationModeType.Unknown:
                            {
                                deviceInfo.NodeId = "";
                                break;
                            }
                        }
                    })
                    ;
        }
    }
}
