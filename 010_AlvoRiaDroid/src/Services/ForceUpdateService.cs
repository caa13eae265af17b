/*
 * Decides whether the installed Android app is older than the minimum version published by the
 * force-update API, and if so returns the store and fallback URLs. A nested listener turns Play
 * Core app-update callbacks into a value that callers can await. The version check and the
 * listener share no state.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Com.Google.Android.Play.Core.Appupdate;
using Com.Google.Android.Play.Core.Install;
using Com.Google.Android.Play.Core.Install.Model;
using Com.Google.Android.Play.Core.Tasks;
using Microsoft.Extensions.Logging;
using ValviMex.Logging.AppCenter;
using AlvoRia.Models.ForceUpdate;
using AlvoRia.Services.App;
using AlvoRia.Services.ForceUpdate;
using AlvoRia.Services.ForceUpdate.Api;

namespace AlvoRia.Droid.Services
{
    [DependencyRegistration(typeof(IForceUpdateService))]
    public class ForceUpdateService : IForceUpdateService
    {
        private IApp app;
        private IForceUpdateApi forceUpdateApi;
        private ILogger logger;
        public ForceUpdateService(IApp app, IForceUpdateApi forceUpdateApi, ILogger logger)
        {
            this.app = app;
            this.forceUpdateApi = forceUpdateApi;
            this.logger = logger;
        }

        /// <summary>
        /// Returns null when the API gives no Android version or the remote version is not greater.
        /// For example, with app version 1.2.0 and remote 1.3, the comparison 1.3 &gt; 1.2.0 holds,
        /// so a result carrying the Android URLs is returned; a remote 1.2.0 returns null.
        /// </summary>
        public async Task<ForceUpdateServiceResult> GetForceUpdateServiceResult()
        {
            var forceUpdateResult = await forceUpdateApi.GetForceUpdateAttributes();

            var forceUpgradeVersion = forceUpdateResult.ForceUpgradeVersionAndroid;

            Version.TryParse(app.AppVersion, out Version currentAppVersion);

            // An empty remote version means no forced update, and it is checked before parsing.
            if (string.IsNullOrEmpty(forceUpgradeVersion))
            {
                return null;
            }

            Version.TryParse(forceUpgradeVersion, out Version newVersion);

            if (newVersion > currentAppVersion)
            {
                return new ForceUpdateServiceResult()
                {
                    ForceUpgradeVersion= forceUpdateResult.ForceUpgradeVersionAndroid,
                    ForceUpgradeUrl= forceUpdateResult.ForceUpgradeUrlAndroid,
                    ForceUpgradeFallbackUrl= forceUpdateResult.ForceUpgradeFallbackUrlAndroid
                };
            }

            return null;
        }

        /// <summary>
        /// Registered as both the success and the failure listener on an update-info request. The
        /// callbacks set result, and GetAppUpdateResult polls it once a second until it leaves
        /// NonReceived.
        /// </summary>
        public class AppUpdateListener : Java.Lang.Object, IOnSuccessListener, IOnFailureListener
        {
            private ILogger logger;
            AppUpdateResults result = AppUpdateResults.NonReceived;
            public enum AppUpdateResults
            {
                NonReceived,
                UpdateAvailable,
                UpdateNotAvailable,
            }
            public AppUpdateListener(ILogger logger)
            {
                this.logger = logger;
            }
            public void OnSuccess(Java.Lang.Object item)
            {
                AppUpdateInfo result = item as AppUpdateInfo;

                if (result == null)
                {
                    this.result = AppUpdateResults.UpdateNotAvailable;
                    return;
                }

                var status = result.UpdateAvailability();
                // An update counts as available only if Play reports one, or one started by the
                // app is in progress, and an immediate update is allowed for it; flexible-only
                // updates yield UpdateNotAvailable.
                if (status.Equals(UpdateAvailability.UpdateAvailable) || status.Equals(UpdateAvailability.DeveloperTriggeredUpdateInProgress))
                {
                    if (result.IsUpdateTypeAllowed(AppUpdateType.Immediate))
                    {
                        logger.LogDebug("UPDATE AVAILABLE", $"{result.AvailableVersionCode()}");
                        this.result = AppUpdateResults.UpdateAvailable;
                        return;
                    }

                    this.result = AppUpdateResults.UpdateNotAvailable;
                    return;
                }

                if (status.Equals(UpdateAvailability.UpdateNotAvailable) || status.Equals(UpdateAvailability.Unknown))
                {
                    logger.LogDebug("UPDATE NOT AVAILABLE", $"{result.AvailableVersionCode()}");
                    this.result = AppUpdateResults.UpdateNotAvailable;
                }
            }

            public async Task<AppUpdateResults> GetAppUpdateResult()
            {
                while (result == AppUpdateResults.NonReceived)
                    await Task.Delay(1000);

                return result;
            }

            /// <summary>
            /// A failure is recorded as no update, which also ends the polling loop.
            /// </summary>
            public void OnFailure(Java.Lang.Exception ex)
            {
                logger.LogDebug(ex);
                this.result = AppUpdateResults.UpdateNotAvailable;
            }
        }
    }
}
