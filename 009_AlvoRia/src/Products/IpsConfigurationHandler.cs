/*
 * Supplies a ConfigurationHandler subtype tagged for IPS that adds no members or overrides of its
 * own, so all configuration behaviour comes from the base class and only the attribute sets it
 * apart.
 */
using Microsoft.Extensions.Logging;
using ValviMex.eConnect.MobileClientApi;
using ValviMex.Localization;
using ValviMex.MessengerHub;
using AlvoRia.ComInterfaces;
using AlvoRia.Models.Products;
using AlvoRia.Products.Configuration;
using AlvoRia.Services.DeviceConfiguration;
using AlvoRia.Services.DeviceSoundIndexFileSystem;
using AlvoRia.Services.IO;
using AlvoRia.Services.Settings;
using AlvoRia.Services.User;
using Acr.UserDialogs;

namespace AlvoRia.Products
{
    /// <summary>
    /// The attribute pairs this class with ConfigurationHandler and IPS; without it this subtype
    /// would carry nothing that distinguishes it from the base class.
    /// </summary>
    [ContextResolution(typeof(ConfigurationHandler), typeof(IPS))]
    public class IpsConfigurationHandler : ConfigurationHandler
    {
        /// <summary>
        /// Forwards all thirteen dependencies to the base constructor in the same order and keeps
        /// no state of its own.
        /// </summary>
        public IpsConfigurationHandler(IComIf comIf, DeviceConfigurationConfig config, Models.Products.IProduct device, IDeviceSoundIndexService soundIndexService,
            ILogger logger, IMessengerHub messengerHub, IChangeLogFileSystemCache changeLogFileSystemCache, IEConnectMobileClientApi eConnectApi, ILocalizer localizer,
            IFileSystemService fileSystemService, IUserService userService, IUserDialogs userDialogs, ISettingsService settingsService) 
            : base(comIf, config, device, soundIndexService, logger, messengerHub, changeLogFileSystemCache, eConnectApi, localizer, fileSystemService, userService, userDialogs, settingsService)
        {
        }
    }
}
