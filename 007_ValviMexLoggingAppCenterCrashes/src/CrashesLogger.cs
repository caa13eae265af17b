/*
 * Sends logged exceptions to App Center Crashes as tracked errors with string properties attached.
 * Log formats the entry and passes the text to AttributeSerializer. When the serializer reports a
 * dictionary, the parsed attributes, the leftover message and the factory's info are merged and
 * sent together. Otherwise only the factory's info, if there is any, goes with the exception.
 */
using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Collections.Generic;
namespace ValviMex.Logging.AppCenter.Crashes
{
    class CrashesLogger : ILogger
    {
        private readonly string _name;
        private readonly ICrashesInfoFactory _infoFactory;

        public CrashesLogger(string name, ICrashesInfoFactory infoFactory)
        {
            _name = name;
            _infoFactory = infoFactory;
        }

        public IDisposable BeginScope<TState>(TState state)
            => throw new NotImplementedException("BeginScope is not implemented in CrashesLogger");

        public bool IsEnabled(LogLevel logLevel)
        {
            // Every level except None counts as enabled, so this logger itself filters out only
            // None.
            return logLevel != LogLevel.None;
        }

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            if (!IsEnabled(logLevel)) return;
            // Entries without an exception are dropped, because TrackError needs an exception to
            // report.
            if (exception == null) return;
            if (formatter == null) throw new ArgumentNullException(nameof(formatter));

            var message = formatter(state, exception);
            // An empty formatted message also drops the entry, even when an exception is present.
            if (string.IsNullOrEmpty(message)) return;

            // This may be null, and both branches below handle that case.
            var info = _infoFactory.GetCrashesInfo();

            var attributes = new Dictionary<string, string>();
            AttributeSerializer.DeserializeMessage(message, out var isDict, out var msg, out attributes);

            if (isDict)
            {
                if (!string.IsNullOrEmpty(msg))
                {
                    attributes.Add("Message§§", msg);
                }
                // Factory info is merged after parsing, so a key present in both takes the factory value.
                info?.Keys.ToList().ForEach(k => attributes[k] = info[k]);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exception, attributes);
            }
            else
            {
                // In this branch the formatted message text is not sent, only the factory's info.
                if (info != null)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(exception, info);
                }
                else
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(exception);
                }
            }
        }
    }
}
