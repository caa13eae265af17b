// Stand-in for the Microsoft.AppCenter packages (AppCenter, Analytics, Crashes), which no registry
// serves here. It sends nothing anywhere: it records what the app hands it, so a run or a test can
// read it back.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static bool IsEnabled { get; private set; }
        public static Type[] StartedServices { get; private set; } = new Type[0];

        public static void Start(string appSecret, params Type[] services)
        {
            StartedServices = services;
            IsEnabled = true;
        }

        public static Task SetEnabledAsync(bool enabled)
        {
            IsEnabled = enabled;
            return Task.CompletedTask;
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static List<(string Name, IDictionary<string, string> Properties)> TrackedEvents { get; } = new List<(string, IDictionary<string, string>)>();

        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            lock (TrackedEvents)
            {
                TrackedEvents.Add((name, properties));
            }
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static List<(Exception Exception, IDictionary<string, string> Properties)> TrackedErrors { get; } = new List<(Exception, IDictionary<string, string>)>();

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            lock (TrackedErrors)
            {
                TrackedErrors.Add((exception, properties));
            }
        }
    }
}
