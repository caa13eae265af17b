/*
 * Registers CrashesLoggerProvider as a singleton ILoggerProvider. TryAddEnumerable adds the same
 * provider type only once, and the container must also supply an ICrashesInfoFactory.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;

namespace ValviMex.Logging.AppCenter.Crashes
{
    public static class CrashesLoggerFactoryExtensions
    {
        public static ILoggingBuilder AddAppCenterCrashes(this ILoggingBuilder builder)
        {
            builder.Services.TryAddEnumerable(ServiceDescriptor.Singleton<ILoggerProvider, ValviMex.Logging.AppCenter.Crashes.CrashesLoggerProvider>());
            return builder;
        }
    }
}
