/*
 * Starts App Center with analytics and crash reporting from the per-platform secret string, and
 * lets callers switch App Center on or off; it is registered as a single shared instance.
 */
using System.Threading.Tasks;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using AlvoRia.Services.AppCenter;

namespace AlvoRia.Droid.Services.AppCenter
{
    [DependencyRegistration(typeof(IAppCenterControl), DependencyRegistrationMethod.RegisterAsSingleton)]
    public class AppCenterControl : IAppCenterControl
    {
        public AppCenterControl()
        {
        }

        public void InitializeAppCenter()
        {
            Microsoft.AppCenter.AppCenter.Start("ios={IOS_APP_SECRET};android={ANDROID_APP_SECRET};uwp={UWP_APP_SECRET}", typeof(Analytics), typeof(Crashes)); ;
        }

        public Task SetEnabledAsync(bool enabled)
        {
            return Microsoft.AppCenter.AppCenter.SetEnabledAsync(enabled);
        }
    }
}
