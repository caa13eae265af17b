/*
 * Runs the FDT5 connection sequence in one async method instead of declared steps. It reads the
 * firmware version, the sound index version and the configuration, settles the main operation
 * mode, and then reads the node id that belongs to that mode into the device info. On a phony
 * interface only the sound index version is read. The device info object is changed in place, so
 * anything that reads device.DeviceInfo afterwards sees the firmware version and node id set here.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AlvoRia.ComInterfaces;
using AlvoRia.Models.Products;
using AlvoRia.Products;
using AlvoRia.Products.Configuration;
using AlvoRia.Products.Data;
using AlvoRia.Services.DeviceConfiguration;
using AlvoRia.Services.DeviceSoundIndexFileSystem;

namespace AlvoRia.Services.DeviceConnection.Products
{
    /// <summary>
    /// Implements device connected logic for FDT5
    /// </summary>
    public class Fdt5ConnectedEventHandler : IDeviceConnectedEventHandler
    {
        /// <inheritdoc />
        public event EventHandler<string> TextFeedback = (sender, text) => { };
        private AlvoRia.ComInterfaces.IComIf comIf;
        private IDeviceSoundIndexService soundIndexService;
        private IDeviceConfigurationService configurationService;
        private IProduct device;
        private FDTxConfigurationHandler configurationHandler;

        /// <summary>
        /// Constructor for <see cref="Fdt5ConnectedEventHandler"/>
        /// </summary>
        public Fdt5ConnectedEventHandler(IDeviceSoundIndexService soundIndexService,
            IDeviceConfigurationService configurationService,
            ConfigurationHandler configurationHandler, AlvoRia.ComInterfaces.IComIf comIf, IProduct device)
        {
            this.comIf = comIf;
            this.configurationService = configurationService;
            // The cast throws InvalidCastException during construction if any other
            // ConfigurationHandler subtype is injected, so this class works only with the FDTx
            // handler.
            this.configurationHandler = (FDTxConfigurationHandler)configurationHandler;
            this.soundIndexService = soundIndexService;
            this.device = device;
        }

        /// <inheritdoc />
        public async Task RunTaskAsync(CancellationToken token)
        {
            if (comIf.IsPhony)
            {
                await soundIndexService.ReadSoundIndexVersionFromDevice(token);
                return;
            }

            var fwCommand = FDT5Commands.ReadExtendedSoftwareVersion();
            // CancellationToken.None is passed, so cancelling the caller's token does not abort
            // this exchange; the token is first honoured by the sound index read.
            await comIf.SendReceive(fwCommand, CancellationToken.None);

            var swr = fwCommand.Response as SwInfoResponse;

            device.DeviceInfo.FirmwareVersion = swr.SwVersion;

            await soundIndexService.ReadSoundIndexVersionFromDevice(token);

            await configurationService.InitializeAsync();

            // The cast requires the device info to be FDTxDeviceInfo; otherwise
            // InvalidCastException is thrown here, after both configuration initializations have
            // already run.
            var deviceInfo = (FDTxDeviceInfo) device.DeviceInfo;
            await configurationHandler.InitializeAsync();
            await configurationHandler.SetMainOperationMode(token);


            // OperationMode is read only after SetMainOperationMode has been awaited. The matching
            // node id parameter is then read and its ListText copied, and any mode outside the
            // three cases leaves NodeId as it was.
            switch (deviceInfo.OperationMode)
            {
                case FDTxConfigurationHandler.OperationModeType.CanOpen:
                {
                    var nodeId = configurationHandler.CanNodeId;
                    await configurationHandler.ReadParameter(nodeId, token, false);
                    deviceInfo.NodeId = nodeId.ListText;
                    break;
                }
                case FDTxConfigurationHandler.OperationModeType.Spc:
                {
                    var nodeId = configurationHandler.SpcNodeId;
                    await configurationHandler.ReadParameter(nodeId, token, false);
                    deviceInfo.NodeId = nodeId.ListText;
                    break;
                }
                case FDTxConfigurationHandler.OperationModeType.Unknown:
                {
                    deviceInfo.NodeId = "";
                    break;
                }
            }
        }
    }
}
