/*
 * Builds the app's Unity dependency container. The constructor creates the IocManager that holds
 * the container, and RegisterAssemblies fills it once at startup. It loads the string dictionaries
 * and adds the platform wrappers, plus factories that build API clients from AppData settings. It
 * then registers the app instance, each given assembly's auto-registrations, the logging extension
 * and the BLE objects, followed by the app services with their lifetimes. Factories run lazily on
 * first resolve, so they may refer to registrations added later in the same method.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Acr.UserDialogs;
using ValviMex.CloudConnectivity.Abstract;
using ValviMex.CloudConnectivity.Xamarin;
using ValviMex.eConnect.MobileClientApi;
using ValviMex.eConnect.MobileClientApi.Models;
using AlvoRia.Services.DependencyResolver;
using ValviMex.Localization;
using ValviMex.Logging.NativeDebug;
using ValviMex.MessengerHub;
using System.Reflection;
using AlvoRia.ComInterfaces;
using AlvoRia.Models;
using AlvoRia.Models.Products;
using AlvoRia.Services.BLE.Bootloader;
using AlvoRia.Services.Companies;
using AlvoRia.Services.ComInterfaces;
using AlvoRia.Services.DeviceConfigV2;
using AlvoRia.Services.DeviceConfigurationBackup;
using AlvoRia.Services.DeviceConnection;
using AlvoRia.Services.DeviceFirmware.Api;
using AlvoRia.Services.ForceUpdate.Api;
using AlvoRia.Services.Navigation;
using AlvoRia.Services.Products;
using AlvoRia.Services.ValviMexWebsiteApiService;
using AlvoRia.Services.Settings;
using AlvoRia.Services.USB;
using Unity;
using Unity.Lifetime;
using Xamarin.Essentials;
using Xamarin.Essentials.Implementation;
using Xamarin.Essentials.Interfaces;
using ValviMex.Logging.AppCenter.Analytics;
using ValviMex.Logging.AppCenter.Crashes;
using AlvoRia.Services.BLE;
using Unity.Extension;
using AlvoRia.ComInterfaces.Ble;
using Plugin.BLE.Abstractions.Contracts;
using Microsoft.Extensions.Logging;
using ValviMex.Logging.AppCenter;
using Unity.Microsoft.Logging;

namespace AlvoRia.Services.App
{
    public class Bootstrapper : IDisposable
    {
        private ContainerAutoRegistrator containerAutoRegistrator;
        
        /// <summary>
        /// Read through IocManager on every use, so once Dispose sets IocManager to null, any
        /// access throws a NullReferenceException.
        /// </summary>
        private IUnityContainer container
        {
            get { return IocManager.UnityContainer; }
        }
        public IocManager IocManager { get; private set; }
        private IApp app;
        private Assembly[] assemblies;
        private INativeConsoleWriter nativeConsoleWriter;
        private IBluetoothLE bluetoothLE;

        public Bootstrapper(IApp app, INativeConsoleWriter nativeConsoleWriter, IBluetoothLE bluetoothLE, params Assembly[] assemblies)
        {
            // IocManager must exist first because the registrator on the next line gets its
            // container through the container property.
            IocManager = new IocManager();
            containerAutoRegistrator = new ContainerAutoRegistrator(container);

            this.app = app;
            this.assemblies = assemblies;
            this.nativeConsoleWriter = nativeConsoleWriter;
            this.bluetoothLE = bluetoothLE;
        }

        public void RegisterAssemblies()
        {
            var xmlDictionaryProvider = new XmlDictionaryProvider(typeof(IApp).Assembly);
            var fallbackXmlDictionaryProvider = new XmlDictionaryProvider(typeof(IApp).Assembly);
            // The primary dictionary is the UI language's where the app has one, the fallback is
            // English.
            xmlDictionaryProvider.Deserialize(new List<string> { "strings_" + CultureInfo.CurrentUICulture.TwoLetterISOLanguageName, "strings_en" });
            fallbackXmlDictionaryProvider.Deserialize(new List<string> { "strings_en" });
            
            container.AddExtension(new Diagnostic());

            // SingletonLifetimeManager keeps one instance for the root container and every child
            // container resolved from it.
            container.RegisterType<IMessengerHub, ValviMex.MessengerHub.MessengerHub>(new SingletonLifetimeManager());
            container.RegisterType<ICloudConnectivity, XamarinCloudConnectivityMonitor>(new SingletonLifetimeManager());

            
            // No lifetime manager is given, so Unity builds a new wrapper object on each resolve.
            container.RegisterType(typeof(IPermissions), typeof(PermissionsImplementation));
            container.RegisterType(typeof(IAppInfo), typeof(AppInfoImplementation));
            container.RegisterType(typeof(IDeviceInfo), typeof(DeviceInfoImplementation));
            container.RegisterType(typeof(ISecureStorage), typeof(SecureStorageImplementation));
            container.RegisterType(typeof(IBrowser), typeof(BrowserImplementation));
            container.RegisterType(typeof(IMainThread), typeof(MainThreadImplementation));
            container.RegisterType(typeof(IGeolocation), typeof(GeolocationImplementation));
            container.RegisterType(typeof(IConnectivity), typeof(ConnectivityImplementation));
            
            // Because of the singleton lifetime this runs once, on the first resolve. The
            // platform, app version and device id read at that moment are built into the one
            // client for the rest of the app's life.
            container.RegisterFactory<IEConnectMobileClientApi>((container) =>
            {
                var settingsService = container.Resolve<ISettingsService>();
                var deviceInfo = container.Resolve<IDeviceInfo>();
                var appInfo = container.Resolve<IAppInfo>();

                var platform = deviceInfo.Platform;
                var version = appInfo.Version;

                // Platforms other than Android and iOS keep the enum's default value.
                SystemTypes systemType = default;
                if (platform == DevicePlatform.Android)
                {
                    systemType = SystemTypes.Android;
                }

                if (platform == DevicePlatform.iOS)
                {
                    systemType = SystemTypes.iOS;
                }

                const ReleaseTypes releaseType = ReleaseTypes.Production;

                var deviceId = settingsService.Preferences.DeviceId;
                return new EConnectMobileClientApi(
                    container.Resolve<ICloudConnectivity>(),
                    AppData.EconnectUrlProd,
                    AppData.Client,
                    deviceId,
                    systemType,
                    releaseType,
                    version,
                    AppData.EconnectUserAgent
                );
            }, new SingletonLifetimeManager());
            
            // These factories have no lifetime manager, so each resolve asks the app's IocManager
            // again and returns whatever comIf or device it holds at that moment. IApp, registered
            // below, must be in place before the first resolve.
            container.RegisterFactory<IComIf>((container) => container.Resolve<IApp>().IocManager.comIf);
            
            container.RegisterFactory<IProduct>((container) => container.Resolve<IApp>().IocManager.device);
            
            container.RegisterFactory<ILocalizer>((container) =>
            {
                // The named "primary" and "secondary" registrations are added further down; they
                // are only looked up when ILocalizer is resolved, and each resolve builds a new
                // Localizer.
                var dictionaryProvider = container.Resolve(typeof(IDictionaryProvider), "primary") as IDictionaryProvider;
                var fallbackDictionaryProvider = container.Resolve(typeof(IDictionaryProvider), "secondary") as IDictionaryProvider;

                return new Localizer(dictionaryProvider, fallbackDictionaryProvider);
            });

            container.RegisterInstance(Acr.UserDialogs.UserDialogs.Instance);

            container.RegisterInstance(typeof(IApp), app);
            container.RegisterInstance(typeof(IDictionaryProvider), "primary", xmlDictionaryProvider);
            container.RegisterInstance(typeof(IDictionaryProvider), "secondary", fallbackXmlDictionaryProvider);

            // Auto-registration runs before the explicit service registrations below. Where both
            // map the same interface without a name, the later explicit registration is the one
            // Unity resolves.
            foreach (var assembly in assemblies)
            {
                AutoRegisterLibraryAssemblies(assembly);
            }
            
            SetupBleLogger();
            // After this call the logging extension can supply ILogger constructor parameters,
            // such as the one BootloaderCom takes.
            RegisterLogger(app, nativeConsoleWriter);
            container.RegisterInstance(typeof(IBluetoothLE), bluetoothLE);
            // This adapter instance is what BootloaderCom receives to watch for connection loss
            // and to disconnect.
            container.RegisterInstance(typeof(IAdapter), bluetoothLE.Adapter);
                
            // ContainerControlledLifetimeManager keeps one instance per container it was
            // registered in. HierarchicalLifetimeManager gives each child container its own
            // instance. TransientLifetimeManager, and calls with no manager, build a new object on
            // every resolve.
            container.RegisterType<IServiceStarter, ServiceStarter>(new ContainerControlledLifetimeManager());
            container.RegisterType<ILoginService, LoginService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IDeviceConnectionService, DeviceConnectionService>(new HierarchicalLifetimeManager());
            container.RegisterType<INavigationManagerHelper, NavigationManagerHelper>(new SingletonLifetimeManager());
            container.RegisterType<ICompaniesService, CompaniesService>(new SingletonLifetimeManager());
            container.RegisterType<IProductService, ProductService>(new SingletonLifetimeManager());
            container.RegisterType<IBleCom, BleCom>(new HierarchicalLifetimeManager());
            // Transient, so each resolve yields a new BootloaderCom with its own semaphore and
            // event subscriptions, which the holder has to unregister or dispose.
            container.RegisterType<IBootloaderCom, BootloaderCom>(new TransientLifetimeManager());
            container.RegisterType<IUSBCom, USBCom>(new SingletonLifetimeManager());
            container.RegisterType<ILocalConfigStorage, LocalConfigStorage>(new HierarchicalLifetimeManager());
            container.RegisterType<IValviMexWebsiteApi, ValviMexWebsiteApi>();
            // The config objects are rebuilt by factories whenever an API that needs them is
            // resolved, with URLs and credentials taken from AppData.
            container.RegisterFactory<ValviMexWebsiteApiConfig>((container) => new ValviMexWebsiteApiConfig(
                AppData.DocumentsApiUrl,
                AppData.DocumentApiAuthorizationUser,
                AppData.DocumentApiAuthorizationPassword
            ));
            container.RegisterType<IDeviceFirmwareApi, DeviceFirmwareApi>();
            container.RegisterType<IForceUpdateApi, ForceUpdateApi>();
            container.RegisterFactory<DeviceFirmwareApiConfig>((container) => new DeviceFirmwareApiConfig(
                AppData.DeviceFirmwareUrlProd,
                AppData.DeviceFirmwareAuthUsername,
                AppData.DeviceFirmwareAuthPassword
            ));
            container.RegisterFactory<ForceUpdateApiConfig>((container) => new ForceUpdateApiConfig(
                AppData.ForceUpdateUrlProd
            ));
        }

        private void AutoRegisterLibraryAssemblies(Assembly autoRegisterAssembly)
        {
            containerAutoRegistrator.RegisterAssembly(autoRegisterAssembly);
            containerAutoRegistrator.RegisterDeviceResolutions(autoRegisterAssembly);
        }

        private void RegisterLogger(IApp app, INativeConsoleWriter nativeConsoleWriter)
        {
            // Trace as the global minimum lets the native console writer receive every level; the
            // two per-provider filters below narrow the other providers.
            var loggerFilterOptions = new LoggerFilterOptions
            {
                MinLevel = LogLevel.Trace
            };

            var loggerProviders = new List<ILoggerProvider>();
            loggerProviders.Add(new NativeLoggerProvider(nativeConsoleWriter));
            loggerProviders.Add(new AnalyticsLoggerProvider());
            loggerProviders.Add(new CrashesLoggerProvider(new CrashesDeviceInfoFactory(app)));

            // Analytics receives exactly Information entries and nothing higher; the crash
            // reporter receives only Error and Critical.
            loggerFilterOptions.AddFilter<AnalyticsLoggerProvider>((logLevel) => logLevel == LogLevel.Information);
            loggerFilterOptions.AddFilter<CrashesLoggerProvider>((logLevel) =>
                logLevel == LogLevel.Critical || logLevel == LogLevel.Error);

            var loggerFactory = new LoggerFactory(loggerProviders, loggerFilterOptions);
            
            container.AddExtension(new LoggingExtension(loggerFactory));
        }

        private void SetupBleLogger()
        {
        }
        
        /// <summary>
        /// Only clears references; neither the container nor the registrator is disposed here.
        /// </summary>
        public void Dispose()
        {
            containerAutoRegistrator = null;
            IocManager = null;
        }
    }
}
