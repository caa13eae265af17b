/*
 * Adds NativeLoggerProvider to the logging services through an AddDebug extension on the builder.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using ValviMex.Logging.NativeDebug;

namespace Microsoft.Extensions.Logging
{
  public static class NativeLoggerFactoryExtensions
  {
    public static ILoggingBuilder AddDebug(this ILoggingBuilder builder)
    {
      // Repeated calls register the provider only once, since TryAddEnumerable skips an identical
      // existing registration.
      builder.Services.TryAddEnumerable(ServiceDescriptor.Singleton<ILoggerProvider, NativeLoggerProvider>());
      return builder;
    }
  }
}
