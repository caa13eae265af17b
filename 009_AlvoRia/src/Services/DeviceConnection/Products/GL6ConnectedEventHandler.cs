/*
 * Declares the GL6 connection steps. One step initializes the device configuration service, and
 * the base class then adds its own steps to the same builder.
 */
using System;
using Microsoft.Extensions.Logging;
using ValviMex.eConnect.MobileClientApi;
using AlvoRia.ComInterfaces;
using AlvoRia.Models.Products;
using AlvoRia.Models.Products.GL6;
using AlvoRia.Products.Configuration;
using AlvoRia.Services.DeviceConfiguration;
using AlvoRia.Services.DeviceVolume;
using AlvoRia.Services.ModeHandler;
using AlvoRia.Services.Settings;

namespace AlvoRia.Services.DeviceConnection.Products
{
    /// <summary>
    /// Handles connection with GL6 device
    /// </summary>
    [ContextResolution(typeof(IDeviceConnectedEventHandler), typeof(GL6))]
    public class GL6ConnectedEventHandler : ConnectionTaskHandler
    {
        private IDeviceConfigurationService configurationService;

        /// <summary>
        /// Constructor for <see cref="GL6ConnectedEventHandler"/>
        /// </summary>
        public GL6ConnectedEventHandler(AlvoRia.ComInterfaces.IComIf comIf, IDeviceConfigurationService configurationService,
            IConfigModeService modeHandler, IProduct device, ISettingsService settingsService,
            IEConnectMobileClientApi eConnectApi, ILogger logger, ConfigurationHandler configurationHandler) : base(
            comIf, modeHandler, device, settingsService, eConnectApi, logger, configurationHandler)
        {
            // Kept only for the INIT_CONFIG step; the other dependencies are handed to the base
            // constructor.
            this.configurationService = configurationService;
        }

        /// <inheritdoc />
        protected override void DeclareEvents(ConnectionTaskHandler.EventBuilder eventBuilder)
        {

            // INIT_CONFIG is added before base.DeclareEvents runs, so it is registered ahead of
            // every step the base class declares. Moving the base call above it would change that
            // order. The step's token is not forwarded to InitializeAsync.
            eventBuilder
                .Add("INIT_CONFIG", false, async (token) => { await configurationService.InitializeAsync(); })
                ;


            base.DeclareEvents(eventBuilder);
        }
    }
}
