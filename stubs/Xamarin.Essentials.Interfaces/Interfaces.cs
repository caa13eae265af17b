// Stand-in for the Xamarin.Essentials.Interfaces package (interfaces over the Xamarin.Essentials static
// APIs), which no registry serves here. Only the members that the app calls are declared; the types in
// the signatures are Xamarin.Essentials 1.8.1's own.
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Xamarin.Essentials.Interfaces
{
    public interface IAppInfo
    {
        string PackageName { get; }
        string Name { get; }
        string VersionString { get; }
        Version Version { get; }
        string BuildString { get; }
    }

    public interface IDeviceInfo
    {
        DevicePlatform Platform { get; }
    }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : Permissions.BasePermission, new();
        Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : Permissions.BasePermission, new();
    }

    public interface ISecureStorage
    {
        Task<string> GetAsync(string key);
        Task SetAsync(string key, string value);
        bool Remove(string key);
        void RemoveAll();
    }

    public interface IBrowser
    {
        Task OpenAsync(string uri);
        Task OpenAsync(string uri, BrowserLaunchMode launchMode);
        Task OpenAsync(Uri uri);
        Task OpenAsync(Uri uri, BrowserLaunchMode launchMode);
    }

    public interface IMainThread
    {
        bool IsMainThread { get; }
        void BeginInvokeOnMainThread(Action action);
        Task InvokeOnMainThreadAsync(Action action);
        Task InvokeOnMainThreadAsync(Func<Task> funcTask);
    }

    public interface IGeolocation
    {
        Task<Location> GetLocationAsync(GeolocationRequest request);
        Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken);
    }

    public interface IConnectivity
    {
        NetworkAccess NetworkAccess { get; }
        event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
    }
}
