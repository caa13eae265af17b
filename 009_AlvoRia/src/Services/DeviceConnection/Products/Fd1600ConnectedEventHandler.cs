/*
 * Declares the startup steps attributed to FD1600 in place of the base steps. The sound index
 * version is read first, then the device is told to identify itself for two seconds and
 * configuration is initialized. Last, three configuration parameters are read into the
 * FD1600-specific DeviceInfo, together with the sound index version read in the first step. No
 * serial or cloud steps are declared here, and with a phony interface only the sound index and
 * configuration steps run.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using AlvoRia.ComInterfaces;
using AlvoRia.Models.Products;
using AlvoRia.Products;
using AlvoRia.Products.Configuration;
using AlvoRia.Services.DeviceConfiguration;
using AlvoRia.Services.DeviceSoundIndexFileSystem;
using AlvoRia.Services.ModeHandler;
using ValviMex.eConnect.MobileClientApi;
using ValviMex.Logging.AppCenter;
using AlvoRia.Services.Settings;
using AlvoRia.Services.DeviceConnection.Exceptions;
using System;

namespace AlvoRia.Services.DeviceConnection.Products
{
    [AlvoRia.ContextResolution(typeof(IDeviceConnectedEventHandler), typeof(FD1600))]
    public class Fd1600ConnectedEventHandler : ConnectionTaskHandler
    {
        IDeviceSoundIndexService soundIndexService;
        IDeviceConfigurationService configurationService;

        public Fd1600ConnectedEventHandler(
            IDeviceSoundIndexService soundIndexService,
            IDeviceConfigurationService configurationService,
            IComIf comIf, IConfigModeService modeHandler, IProduct device, ISettingsService settingsService, IEConnectMobileClientApi eConnectApi, ILogger logger, AlvoRia.Products.Configuration.ConfigurationHandler configurationHandler) : base(comIf, modeHandler, device, settingsService, eConnectApi, logger, configurationHandler)
        {
            this.configurationService = configurationService;
            this.soundIndexService = soundIndexService;
        }
        protected override void DeclareEvents(EventBuilder eventBuilder)
        {
            eventBuilder
                .Add(localizationKey: "GETTING_SOUND_INDEX",
                    requireConnection: false,
                    func: async (token) => await soundIndexService.ReadSoundIndexVersionFromDevice(token))
                .Add(localizationKey: "INDICATING_CONNECTION_ON_DEVICE",
                    requireConnection: true,
                    func: async (token) =>
                    {

                        // Identify is switched on, held for 2000 ms, then switched off.
                        var identifySelfCommand = FD1600Commands.IdentifySelf(true);
                        var stopIdentifySelfCommand = FD1600Commands.IdentifySelf(false);

                        var deviceInfo = (FD1600DeviceInfo)device.DeviceInfo;
                        await ComIf.SendReceive(identifySelfCommand, token);
                        await Task.Delay(2000, token);
                        await ComIf.SendReceive(stopIdentifySelfCommand, token);
                    })
                .Add(localizationKey: "INIT_CONFIG",
                    requireConnection: false,
                    func: async (token) =>
                    {
                        await configurationService.InitializeAsync();
                    })
                .Add(localizationKey: "GET_DEVICE_INFO",
                requireConnection: true,
                func: async (token) =>
                {
                    // Single throws if any of these ids is missing or appears twice, and each cast
                    // requires the stated control type. The reads then run one after another on
                    // the same token.
                    var mainMode = (AlvoRia.Products.Configuration.OptionsControl)configurationHandler.Configuration.Parameters.Single(p => p.Id == "MAIN_MODE");
                    var unitId = (AlvoRia.Products.Configuration.OptionsControl)configurationHandler.Configuration.Parameters.Single(p => p.Id == "UNIT_ID");
                    var macAddress = (MacControl)configurationHandler.Configuration.Parameters.Single(p => p.Id == "MAC_ADDRESS");

                    await configurationHandler.ReadParameter(mainMode, token);
                    await configurationHandler.ReadParameter(unitId, token);
                    await configurationHandler.ReadParameter(macAddress, token);

                    // The cast throws InvalidCastException unless the product's DeviceInfo is an
                    // FD1600DeviceInfo. MainMode is the option value converted to the handler's
                    // enum, while UnitId and MacAddress take the controls' ListText.
                    var deviceInfo = (FD1600DeviceInfo)device.DeviceInfo;
                    deviceInfo.MainMode = (FD1600ConfigurationHandler.MainMode)mainMode.Value;
                    deviceInfo.UnitId = unitId.ListText;
                    deviceInfo.MacAddress = macAddress.ListText;
                    // Relies on the GETTING_SOUND_INDEX step having run earlier in this list.
                    deviceInfo.SoundIndexVersion = soundIndexService.SoundIndexVersion;
                });
        }
    }
}
