/*
 * Tracks whether the location permission and service, the storage read and write permissions, the
 * Bluetooth permission and the Bluetooth adapter are usable, and reports one combined result.
 * CheckAllFeatures checks the current permission statuses, then requests them, choosing the calls
 * by platform and system version. It then probes the location service and folds everything into
 * one boolean, overwriting the state properties on each run. StartMonitor runs a loop that repeats
 * this every two seconds and raises OnExceptionStateUpdated with each result until StopMonitor
 * cancels it. All permission calls run on the main thread through IMainThread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.Contracts;
using AlvoRia.Services.App;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace AlvoRia.Services
{
    /// <summary>
    /// The message joins the given names with commas, e.g. "Missing feature(s): Bluetooth,
    /// Location".
    /// </summary>
    public class MissingFeatureException : Exception
    {
        public MissingFeatureException(IEnumerable<string> missingFeaturesNames) : base($"Missing feature(s): {string.Join(", ", missingFeaturesNames)}")
        { }
    }

    [DependencyRegistration(typeof(ISystemFeatureMonitorService), DependencyRegistrationMethod.Singleton)]
    public class SystemFeatureMonitorService : ISystemFeatureMonitorService, IDisposable
    {
        public SystemFeatureMonitor.SystemFeatureState LocationWhenInUseState { get; private set; }
        public SystemFeatureMonitor.SystemFeatureState StorageWriteState { get; private set; }
        public SystemFeatureMonitor.SystemFeatureState StorageReadState { get; private set; }
        public SystemFeatureMonitor.SystemFeatureState BluetoothPermissionState { get; private set; }
        public BluetoothState BluetoothState => bluetoothle.State;
        public event EventHandler<SystemFeatureMonitor.ExceptionStateUpdatedEventArgs> OnExceptionStateUpdated;

        /// <summary>
        /// Maps permission results to feature states; Denied and Restricted both count as
        /// NotPermitted. A status not listed here makes the lookup throw KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<PermissionStatus, SystemFeatureMonitor.SystemFeatureState> PermissionStatusToSystemFeatureState = new() {
            { PermissionStatus.Denied, SystemFeatureMonitor.SystemFeatureState.NotPermitted },
            { PermissionStatus.Disabled, SystemFeatureMonitor.SystemFeatureState.Off },
            { PermissionStatus.Granted, SystemFeatureMonitor.SystemFeatureState.On },
            { PermissionStatus.Restricted, SystemFeatureMonitor.SystemFeatureState.NotPermitted },
            { PermissionStatus.Unknown, SystemFeatureMonitor.SystemFeatureState.Unknown }
        };

        private const int StatePollRateMs = 2000;

        private IPermissions permissions;
        private IGeolocation geolocation;
        private IBluetoothLE bluetoothle;
        private IApp app;
        private IMainThread mainThread;
        private CancellationTokenSource cancellationTokenSource;

        public SystemFeatureMonitorService(
            IPermissions permissions, 
            IBluetoothLE bluetoothle, 
            IGeolocation geolocation, 
            IMainThread mainThread,
            IApp app)
        {
            this.permissions = permissions;
            this.bluetoothle = bluetoothle;
            this.geolocation = geolocation;
            this.mainThread = mainThread;
            this.app = app;
            cancellationTokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// Android with system version 30 runs GetMissingPermissions, then RequestPermissions, then
        /// forces both storage states On because 30 &gt; 29. Android 31 or later checks and
        /// requests only location plus the Bluetooth permission through IApp, and storage is again
        /// forced On. iOS 14 or later checks storage and location, requests storage, then requests
        /// location as below. Cancellation surfaces as OperationCanceledException.
        /// </summary>
        public async Task<bool> CheckAllFeatures(CancellationToken cancellationToken)
        {
            if(app.SystemVersion >= 31 && app.Platform == PlatformType.Android)
            {
                await GetMissingPermissionsExceptStorage(cancellationToken);
                await mainThread.InvokeOnMainThreadAsync(async () =>
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    BluetoothPermissionState = PermissionStatusToSystemFeatureState[await app.CheckStatusBLEPermissionAsync()];
                });
            }
            else
            {
                await GetMissingPermissions(cancellationToken);
            }
            if(app.SystemVersion >= 14 && app.Platform == PlatformType.IOS)
            {
                await RequestStoragePermission(cancellationToken);
                await mainThread.InvokeOnMainThreadAsync(async () =>
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // The location request is started without being awaited. The loop then polls
                    // the status every 500 ms until it leaves Unknown or the token is cancelled.
                    _ = permissions.RequestAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>();
                    while (await permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>() == PermissionStatus.Unknown)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        await Task.Delay(500);
                    }
                    // Storage states are read again here, replacing the values that
                    // RequestStoragePermission just set.
                    StorageWriteState = PermissionStatusToSystemFeatureState[await permissions.CheckStatusAsync<Permissions.StorageWrite>()];
                    StorageReadState = PermissionStatusToSystemFeatureState[await permissions.CheckStatusAsync<Permissions.StorageRead>()];
                    LocationWhenInUseState = PermissionStatusToSystemFeatureState[await permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>()];
                });
            }
            else if (app.SystemVersion >= 31 && app.Platform == PlatformType.Android)
            {
                await RequestPermissionsExceptStorage(cancellationToken);
                await mainThread.InvokeOnMainThreadAsync(async () =>
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    BluetoothPermissionState = PermissionStatusToSystemFeatureState[await app.RequestBLEPermissionAsync()];
                });
            }
            else
            {
                await RequestPermissions(cancellationToken);
            }
            
            // Only a granted location permission leads to probing the location service, and that
            // probe can lower the state to Off.
            if (LocationWhenInUseState == SystemFeatureMonitor.SystemFeatureState.On)
            {
                await UpdateLocatorStatus(cancellationToken);
            }

            // Storage counts as granted on Android with a system version above 29, whatever the
            // permission calls returned.
            if (app.SystemVersion > 29 && app.Platform == PlatformType.Android)
            {
                StorageWriteState = SystemFeatureMonitor.SystemFeatureState.On;
                StorageReadState = SystemFeatureMonitor.SystemFeatureState.On;
            }

            var isOk = LocationWhenInUseState == SystemFeatureMonitor.SystemFeatureState.On &&
                   StorageWriteState == SystemFeatureMonitor.SystemFeatureState.On &&
                   StorageReadState == SystemFeatureMonitor.SystemFeatureState.On;

            // On an emulator the Bluetooth adapter state is left out, so the result depends only
            // on location and storage.
            if (!app.IsEmulator)
            {
                isOk &= BluetoothState == BluetoothState.On;
            }
            return isOk;
        }

        public void StartMonitor()
        {
            // The previous source is disposed and replaced so the monitor can start again after
            // StopMonitor; the new token is the one the loop watches.
            cancellationTokenSource.Dispose();
            cancellationTokenSource = new CancellationTokenSource();
            var token = cancellationTokenSource.Token;
            try
            {
                // MonitorSystemFeatures is async void, so this call returns at its first await and
                // the loop continues in the background.
                MonitorSystemFeatures(token);
            }
            catch (TaskCanceledException)
            { }
        }

        public void StopMonitor()
        {
            // The loop ends at its next cancellation check, in Task.Delay or a permission step, by
            // catching OperationCanceledException.
            cancellationTokenSource.Cancel();
        }

        private async void MonitorSystemFeatures(CancellationToken cancellationToken)
        {
            try
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    var isOk = await CheckAllFeatures(cancellationToken);
                    // Raised after every check, not only when the result changes, so listeners get
                    // a result roughly every two seconds plus the time the check takes.
                    OnExceptionStateUpdated?.Invoke(this, new SystemFeatureMonitor.ExceptionStateUpdatedEventArgs(isOk));
                    await Task.Delay(StatePollRateMs, cancellationToken);
                }
            }
            catch (OperationCanceledException)
            { }
        }

        private async Task UpdateLocatorStatus(CancellationToken cancellationToken)
        {
            try
            {
                // A lowest-accuracy fix with a 100 ms timeout serves as a probe. Returning sets
                // the state On, FeatureNotEnabledException sets it Off, and any other exception
                // propagates to CheckAllFeatures.
                await geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Lowest, TimeSpan.FromMilliseconds(100)), cancellationToken);
                LocationWhenInUseState = SystemFeatureMonitor.SystemFeatureState.On;
            }
            catch (FeatureNotEnabledException)
            {
                LocationWhenInUseState = SystemFeatureMonitor.SystemFeatureState.Off;
            }
        }

        /// <summary>
        /// Requests only location, for Android 31 or later, where storage is forced On and the
        /// Bluetooth permission is requested separately.
        /// </summary>
        private Task RequestPermissionsExceptStorage(CancellationToken cancellationToken)
        {
            return mainThread.InvokeOnMainThreadAsync(async () =>
            {
                cancellationToken.ThrowIfCancellationRequested();
                LocationWhenInUseState = PermissionStatusToSystemFeatureState[await permissions.RequestAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>()];
            });
        }
        /// <summary>
        /// Each request is awaited before the next, with a cancellation check in between, so a
        /// cancel can leave later states holding values from the previous run.
        /// </summary>
        private Task RequestPermissions(CancellationToken cancellationToken)
        {
            return mainThread.InvokeOnMainThreadAsync(async () =>
            {
                    cancellationToken.ThrowIfCancellationRequested();
                    StorageWriteState = PermissionStatusToSystemFeatureState[await permissions.RequestAsync<Permissions.StorageWrite>()];

                    cancellationToken.ThrowIfCancellationRequested();
                    StorageReadState = PermissionStatusToSystemFeatureState[await permissions.RequestAsync<Permissions.StorageRead>()];

                    cancellationToken.ThrowIfCancellationRequested();
                    LocationWhenInUseState = PermissionStatusToSystemFeatureState[await permissions.RequestAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>()];
            });
        }

        private Task RequestStoragePermission(CancellationToken cancellationToken)
        {
            return mainThread.InvokeOnMainThreadAsync(async () =>
            {
                    cancellationToken.ThrowIfCancellationRequested();
                    StorageWriteState = PermissionStatusToSystemFeatureState[await permissions.RequestAsync<Permissions.StorageWrite>()];

                    cancellationToken.ThrowIfCancellationRequested();
                    StorageReadState = PermissionStatusToSystemFeatureState[await permissions.RequestAsync<Permissions.StorageRead>()];
            });
        }

        /// <summary>
        /// Reads the current statuses with CheckStatusAsync, which does not prompt, unlike the
        /// Request methods.
        /// </summary>
        private Task GetMissingPermissions(CancellationToken cancellationToken)
        {
            return mainThread.InvokeOnMainThreadAsync(async () =>
            {
                    cancellationToken.ThrowIfCancellationRequested();
                    StorageWriteState = PermissionStatusToSystemFeatureState[await permissions.CheckStatusAsync<Permissions.StorageWrite>()];

                    cancellationToken.ThrowIfCancellationRequested();
                    StorageReadState = PermissionStatusToSystemFeatureState[await permissions.CheckStatusAsync<Permissions.StorageRead>()];

                    cancellationToken.ThrowIfCancellationRequested();
                    LocationWhenInUseState = PermissionStatusToSystemFeatureState[await permissions.CheckStatusAsync<Permissions.LocationWhenInUse>()];
            });
        }

        private Task GetMissingPermissionsExceptStorage(CancellationToken cancellationToken)
        {
            return mainThread.InvokeOnMainThreadAsync(async () =>
            {
                cancellationToken.ThrowIfCancellationRequested();
                LocationWhenInUseState = PermissionStatusToSystemFeatureState[await permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>()];
                
            });
        }

        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// disposedValue makes repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    cancellationTokenSource.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
