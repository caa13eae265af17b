/*
 * Forwards Microsoft.Extensions.Logging messages to App Center Analytics as tracked events.
 * Registering the provider lets the logging system create one logger per category name. Each
 * logger formats the log entry and parses the text with AttributeSerializer into an event name and
 * attributes. It then sends one event through Analytics.TrackEvent.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;

using System;
using System.Collections.Generic;

namespace ValviMex.Logging.AppCenter.Analytics
{

    public static class AnalyticsLoggerFactoryExtensions
    {
        public static ILoggingBuilder AddAppCenterAnalytics(this ILoggingBuilder builder)
        {
            // TryAddEnumerable skips the registration when this provider type is already
            // registered, so calling the method twice gives one provider.
            builder.Services.TryAddEnumerable(ServiceDescriptor.Singleton<ILoggerProvider, AnalyticsLoggerProvider>());
            return builder;
        }
    }

    [ProviderAlias("Analytics")]
    public class AnalyticsLoggerProvider : ILoggerProvider
    {
        public ILogger CreateLogger(string name)
        {
            return new AnalyticsLogger(name);
        }

        public void Dispose() 
        {
        }
    }

    internal class AnalyticsLogger : ILogger
    {
        private readonly string _name;

        public AnalyticsLogger(string name)
        {
            _name = name;
        }

        public IDisposable BeginScope<TState>(TState state)
        {
            throw new NotImplementedException("BeginScope is not implemented in AnalyticsLogger");
        }

        public bool IsEnabled(LogLevel logLevel)
        {
            // Every level except None passes, so Trace and Debug messages also become events
            // unless logging filters drop them first.
            return logLevel != LogLevel.None;
        }

        public void Log<TState>(LogLevel logLevel,
            EventId eventId,
            TState state,
            Exception exception,
            Func<TState, Exception, string> formatter)
        {
            if (!IsEnabled(logLevel))
            {
                return;
            }

            if (formatter == null)
            {
                throw new ArgumentNullException(nameof(formatter));
            }

            var message = formatter(state, exception);

            // A null or empty formatted message produces no event.
            if (string.IsNullOrEmpty(message))
            {
                return;
            }

            bool isFrom = false;
            string eventName = null;
            Dictionary<string, string> attributes = null;

            AttributeSerializer.DeserializeMessage(message, out isFrom, out eventName, out attributes);

            if (string.IsNullOrEmpty(eventName))
            {
                // If parsing yields no event name, the event is still sent under this fixed name.
                eventName = "AnalyticsLogger:Unknown";
            }

            global::Microsoft.AppCenter.Analytics.Analytics.TrackEvent(eventName, attributes);
        }
    }
}
