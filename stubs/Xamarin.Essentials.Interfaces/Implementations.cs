// Stand-in for the Xamarin.Essentials.Implementation classes of the Xamarin.Essentials.Interfaces
// package. Off-device, Xamarin.Essentials' own platform calls throw, so these do the work the way the
// Android device would: platform Android, app info from the app's assembly, permissions granted, the
// location from a setting, the browser recording the pages it is asked to open.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials.Interfaces;

namespace Xamarin.Essentials.Implementation
{
    public class AppInfoImplementation : IAppInfo
    {
        /// <summary>The app's assembly; the entry assembly unless the host sets it.</summary>
        public static Assembly AppAssembly { get; set; }

        private static Assembly Source => AppAssembly ?? Assembly.GetEntryAssembly() ?? typeof(AppInfoImplementation).Assembly;

        public string PackageName => Source.GetName().Name;

        public string Name => Source.GetCustomAttribute<AssemblyTitleAttribute>()?.Title
            ?? Source.GetCustomAttribute<AssemblyProductAttribute>()?.Product
            ?? Source.GetName().Name;

        public Version Version => Source.GetName().Version ?? new Version(1, 0, 0, 0);

        public string VersionString
        {
            get
            {
                var informational = Source.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
                return string.IsNullOrEmpty(informational) ? Version.ToString(3) : informational.Split('+')[0];
            }
        }

        public string BuildString => Math.Max(Version.Build, 0).ToString(CultureInfo.InvariantCulture);
    }

    public class DeviceInfoImplementation : IDeviceInfo
    {
        public DevicePlatform Platform => DevicePlatform.Android;
    }

    public class PermissionsImplementation : IPermissions
    {
        /// <summary>
        /// The answer to every check and request: Granted, or what ALVORIA_PERMISSIONS names
        /// (Denied, Disabled, Restricted, Unknown). The host may change it at run time.
        /// </summary>
        public static PermissionStatus Answer { get; set; } =
            Enum.TryParse(Environment.GetEnvironmentVariable("ALVORIA_PERMISSIONS"), true, out PermissionStatus status) ? status : PermissionStatus.Granted;

        public Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : Permissions.BasePermission, new()
        {
            return Task.FromResult(Answer);
        }

        public Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : Permissions.BasePermission, new()
        {
            return Task.FromResult(Answer);
        }
    }

    public class GeolocationImplementation : IGeolocation
    {
        public const double DefaultLatitude = 47.3769;
        public const double DefaultLongitude = 8.5417;
        public const double DefaultAccuracy = 10;

        /// <summary>
        /// Where the device is: ALVORIA_LOCATION as "lat,lon" or "lat,lon,accuracy"; "off" makes the
        /// location service disabled (FeatureNotEnabledException). The host may set it at run time.
        /// </summary>
        public static string Setting { get; set; } = Environment.GetEnvironmentVariable("ALVORIA_LOCATION");

        public Task<Location> GetLocationAsync(GeolocationRequest request)
        {
            return GetLocationAsync(request, CancellationToken.None);
        }

        public Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
        {
            cancelToken.ThrowIfCancellationRequested();
            var setting = Setting?.Trim();
            if (string.Equals(setting, "off", StringComparison.OrdinalIgnoreCase))
            {
                throw new FeatureNotEnabledException("Location services are not enabled on device.");
            }

            double latitude = DefaultLatitude, longitude = DefaultLongitude, accuracy = DefaultAccuracy;
            if (!string.IsNullOrEmpty(setting))
            {
                var parts = setting.Split(',').Select(p => double.Parse(p.Trim(), CultureInfo.InvariantCulture)).ToArray();
                latitude = parts[0];
                longitude = parts[1];
                accuracy = parts.Length > 2 ? parts[2] : DefaultAccuracy;
            }

            return Task.FromResult(new Location(latitude, longitude, DateTimeOffset.UtcNow) { Accuracy = accuracy });
        }
    }

    public class BrowserImplementation : IBrowser
    {
        private static readonly List<Uri> opened = new List<Uri>();

        /// <summary>Raised with every page the app asks to open; the host may show it.</summary>
        public static event Action<Uri, BrowserLaunchMode> Opening;

        public static IReadOnlyList<Uri> Opened
        {
            get
            {
                lock (opened)
                {
                    return opened.ToArray();
                }
            }
        }

        public Task OpenAsync(string uri) => OpenAsync(new Uri(uri), BrowserLaunchMode.SystemPreferred);

        public Task OpenAsync(string uri, BrowserLaunchMode launchMode) => OpenAsync(new Uri(uri), launchMode);

        public Task OpenAsync(Uri uri) => OpenAsync(uri, BrowserLaunchMode.SystemPreferred);

        public Task OpenAsync(Uri uri, BrowserLaunchMode launchMode)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }

            lock (opened)
            {
                opened.Add(uri);
            }

            Console.WriteLine($"[browser] open {uri}");
            Opening?.Invoke(uri, launchMode);
            return Task.CompletedTask;
        }
    }

    public class ConnectivityImplementation : IConnectivity
    {
        private static NetworkAccess setting = Enum.TryParse(Environment.GetEnvironmentVariable("ALVORIA_NETWORK"), out NetworkAccess access) ? access : NetworkAccess.Internet;
        private static event EventHandler<ConnectivityChangedEventArgs> changed;

        /// <summary>
        /// The network the device has: ALVORIA_NETWORK (None, Local, Internet...), Internet when
        /// unset. The host may change it at run time; every instance then reports the change.
        /// </summary>
        public static NetworkAccess Setting
        {
            get => setting;
            set
            {
                setting = value;
                changed?.Invoke(null, new ConnectivityChangedEventArgs(value, new ConnectionProfile[0]));
            }
        }

        public NetworkAccess NetworkAccess => setting;

        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged
        {
            add => changed += value;
            remove => changed -= value;
        }
    }
}
