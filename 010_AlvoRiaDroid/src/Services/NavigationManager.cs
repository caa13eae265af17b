/*
 * Follows the activity lifecycle to keep the navigation helper pointed at the activity that can
 * currently host navigation. Every callback writes a trace log with the activity type. Pausing any
 * activity tells the helper its view context is lost, and resuming one that implements
 * INavigationViewContext hands that activity over as the new context. Because Android pauses the
 * old activity before resuming the next, the helper sees the loss first and then the new context.
 */
using System;
using Microsoft.Extensions.Logging;
using ValviMex.Logging.AppCenter;
using ValviMex.Logging.NativeDebug;
using AlvoRia.Services.Navigation;

namespace AlvoRia.Droid.Services
{
    [DependencyRegistration(typeof(INavigationManager), DependencyRegistrationMethod.ActivityLifeCycleCallbacks)]
    public class NavigationManager : Java.Lang.Object, 
                                     Android.App.Application.IActivityLifecycleCallbacks,
                                     INavigationManager
    {
        INavigationManagerHelper     navigationManagerHelper;
        ILogger                      logger;

        public NavigationManager(INavigationManagerHelper  navigationManagerHelper,
                                 ILogger                   logger)
        {
            this.navigationManagerHelper      = navigationManagerHelper;
            this.logger                       = logger;
        }

        //Implement IActivityLifecycleCallbacks interface
        #region IActivityLifecycleCallbacks Members
        public void OnActivityCreated(Android.App.Activity activity, Android.OS.Bundle savedInstanceState)
        {
            logger.LogTrace($"OnActivityCreated {activity.GetType().Name}");
        }

        public void OnActivityDestroyed(Android.App.Activity activity)
        {
            logger.LogTrace($"OnActivityDestroyed {activity.GetType().Name}");
        }

        public void OnActivityPaused(Android.App.Activity activity)
        {
            logger.LogTrace($"OnActivityPaused {activity.GetType().Name}");
            // Called for every activity, whether or not it was a navigation context.
            navigationManagerHelper.NavigationViewContextWasLost();
        }

        public void OnActivityResumed(Android.App.Activity activity)
        {
            logger.LogTrace($"OnActivityResumed {activity.GetType().Name}");

            // A resumed activity without INavigationViewContext leaves the helper with no context
            // until another such activity resumes.
            if (activity is INavigationViewContext navigationViewContext)
            {
                navigationManagerHelper.NavigationViewContextChanged(navigationViewContext);
            }
        }

        public void OnActivitySaveInstanceState(Android.App.Activity activity, Android.OS.Bundle outState)
        {
            logger.LogTrace($"OnActivitySaveInstanceState {activity.GetType().Name}");
        }

        public void OnActivityStarted(Android.App.Activity activity)
        {
            logger.LogTrace($"OnActivityStarted {activity.GetType().Name}");
        }

        public void OnActivityStopped(Android.App.Activity activity)
        {
            logger.LogTrace($"OnActivityStopped {activity.GetType().Name}");
        }
        #endregion        
    }
}
