/*
 * Binds the GL6 product to a configuration handler that adds nothing of its own. No member is
 * overridden, so parameter setup and factory-default handling come entirely from
 * ConfigurationHandler. The constructor only hands its thirteen dependencies to the base
 * constructor, in the same order.
 */
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using ValviMex.eConnect.MobileClientApi;
using ValviMex.Localization;
using ValviMex.MessengerHub;
using AlvoRia.ComInterfaces;
using AlvoRia.Models.Products;
using AlvoRia.Models.Products.GL6;
using AlvoRia.Products.Configuration;
using AlvoRia.Services.DeviceConfiguration;
using AlvoRia.Services.DeviceSoundIndexFileSystem;
using AlvoRia.Services.IO;
using AlvoRia.Services.Settings;
using AlvoRia.Services.User;

namespace AlvoRia.Products
{
    /// <summary>
    /// The attribute ties the ConfigurationHandler role to the GL6 type, and it is the only
    /// GL6-specific element in this class.
    /// </summary>
    [ContextResolution(typeof(ConfigurationHandler), typeof(GL6))]
    public class GL6ConfigurationHandler : ConfigurationHandler
    {
        public GL6ConfigurationHandler(
            IComIf comIf,
            DeviceConfigurationConfig config,
            IProduct device,
            IDeviceSoundIndexService soundIndexService,
            ILogger logger,
            IMessengerHub messengerHub,
            IChangeLogFileSystemCache changeLogFileSystemCache,
            IEConnectMobileClientApi eConnectApi,
            ILocalizer localizer,
            IFileSystemService fileSystemService,
            IUserService userService,
            IUserDialogs userDialogs,
            ISettingsService settingsService) : base(comIf, config, device, soundIndexService, logger, messengerHub, changeLogFileSystemCache, eConnectApi, localizer, fileSystemService, userService, userDialogs, settingsService)
        {

        }
    }
}
