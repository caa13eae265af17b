/*
 * Declares the IPS connection steps, which consist of a single step that initializes the device
 * configuration service.
 */
using Microsoft.Extensions.Logging;
using ValviMex.eConnect.MobileClientApi;
using AlvoRia.ComInterfaces;
using AlvoRia.Models.Products;
using AlvoRia.Products;
using AlvoRia.Products.Configuration;
using AlvoRia.Services.DeviceConfiguration;
using AlvoRia.Services.DeviceSoundIndexFileSystem;
using AlvoRia.Services.ModeHandler;
using AlvoRia.Services.Settings;

namespace AlvoRia.Services.DeviceConnection.Products
{
    /// <summary>
    /// Implements device connected logic for IPS
    /// </summary>
    [ContextResolution(typeof(IDeviceConnectedEventHandler), typeof(IPS))]
    public class IpsConnectedEventHandler : ConnectionTaskHandler
    {
        private IDeviceConfigurationService configurationService;

        /// <summary>
        /// Constructor for <see cref="IpsConnectedEventHandler"/>
        /// </summary>
        public IpsConnectedEventHandler(AlvoRia.ComInterfaces.IComIf comIf, IDeviceConfigurationService configurationService,
            IConfigModeService modeHandler, IProduct device, ISettingsService settingsService,
            IEConnectMobileClientApi eConnectApi, ILogger logger, ConfigurationHandler configurationHandler) : base(
            comIf, modeHandler, device, settingsService, eConnectApi, logger, configurationHandler)
        {
            // This is the only dependency kept by the class; everything else passed to the
            // constructor is forwarded to the base class.
            this.configurationService = configurationService;
        }

        /// <inheritdoc />
        protected override void DeclareEvents(ConnectionTaskHandler.EventBuilder eventBuilder)
        {
            // base.DeclareEvents is not called, so this override contributes the INIT_CONFIG step
            // alone. The step's token is not passed to InitializeAsync, so cancelling it does not
            // interrupt configuration initialization once it has started.
            eventBuilder
                .Add("INIT_CONFIG", false, async token => { await this.configurationService.InitializeAsync(); });
        }
    }
}
