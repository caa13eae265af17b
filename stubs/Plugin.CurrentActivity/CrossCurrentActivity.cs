// Stand-in for the Plugin.CurrentActivity package, which no registry serves here. It follows the
// activities of the Android stand-in (stubs/Android) through the application's lifecycle callbacks
// and hands out the one in front and the application's context.
using System;
using Android.App;
using Android.Content;
using Android.OS;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        /// <summary>The activity last created, started or resumed; null once it is destroyed.</summary>
        Activity Activity { get; set; }

        /// <summary>The application (the object that Init was given, else the running one).</summary>
        Context AppContext { get; }

        void Init(Application application);

        void Init(Activity activity, Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        private static readonly Lazy<ICurrentActivity> current = new Lazy<ICurrentActivity>(() => new CurrentActivityImplementation());

        public static ICurrentActivity Current => current.Value;
    }

    public class CurrentActivityImplementation : Java.Lang.Object, ICurrentActivity, Application.IActivityLifecycleCallbacks
    {
        private readonly object gate = new object();
        private WeakReference<Activity> activity;
        private Application application;

        public Activity Activity
        {
            get
            {
                lock (gate)
                {
                    return activity != null && activity.TryGetTarget(out var a) ? a : null;
                }
            }
            set
            {
                lock (gate)
                {
                    activity = value == null ? null : new WeakReference<Activity>(value);
                }
            }
        }

        public Context AppContext => (Context)application ?? Application.Context;

        public void Init(Application application)
        {
            if (application == null || ReferenceEquals(this.application, application))
            {
                return;
            }

            this.application?.UnregisterActivityLifecycleCallbacks(this);
            this.application = application;
            application.RegisterActivityLifecycleCallbacks(this);
        }

        public void Init(Activity activity, Bundle bundle)
        {
            Init(activity.Application);
            Activity = activity;
        }

        public void OnActivityCreated(Activity activity, Bundle savedInstanceState) => Activity = activity;

        public void OnActivityStarted(Activity activity) => Activity = activity;

        public void OnActivityResumed(Activity activity) => Activity = activity;

        public void OnActivityPaused(Activity activity)
        {
        }

        public void OnActivityStopped(Activity activity)
        {
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
        }

        public void OnActivityDestroyed(Activity activity)
        {
            lock (gate)
            {
                if (ReferenceEquals(Activity, activity))
                {
                    this.activity = null;
                }
            }
        }
    }
}
