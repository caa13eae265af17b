/*
 * Adds `ILogger` extension overloads for every standard log level that take an extra `attrs`
 * object, fold it into the message text through `AttributeSerializer`, and pass the result on to
 * Microsoft's `LoggerExtensions`. Each level has three attribute shapes: message plus attrs,
 * exception plus attrs, and exception plus message plus attrs. A further set logs a bare
 * exception. Strings built here can be split back into message and attributes by
 * `AttributeSerializer.DeserializeMessage`.
 */
using System;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

#nullable enable

namespace ValviMex.Logging.AppCenter
{
    /// <summary>
    /// The methods keep no state and only reshape their arguments; level filtering and output stay
    /// with whatever provider backs the `ILogger`.
    /// </summary>
    public static class AppCenterExtensions
    {
        /////////// With attributes

        public static void LogCritical(this ILogger logger, string msg, object attrs)
        {
            // With msg "Saved" and attrs `new { Id = 7 }`, Json.NET serializes the attrs object
            // and the logged text becomes "Saved§§§<{"Id":7}". Anonymous objects and dictionaries
            // both serialize this way.
            logger.LogCritical(AttributeSerializer.SerializeMessage(msg, attrs));
        }

        public static void LogCritical(this ILogger logger, Exception exception, object attrs)
        {
            // Calling `LoggerExtensions` by its static name pins the call to Microsoft's overload;
            // extension-call syntax here would also consider this class's own (Exception, object)
            // overloads. With no leading message, the text starts directly with the marker.
            LoggerExtensions.LogCritical(logger, exception, AttributeSerializer.SerializeMessage(attrs));
        }

        public static void LogCritical(this ILogger logger, Exception exception, string message, object attrs)
        {
            LoggerExtensions.LogCritical(logger, exception, AttributeSerializer.SerializeMessage(message, attrs));
        }

        public static void LogDebug(this ILogger logger, string msg, object attrs)
        {
            logger.LogDebug(AttributeSerializer.SerializeMessage(msg, attrs));
        }

        public static void LogDebug(this ILogger logger, Exception exception, object attrs)
        {
            LoggerExtensions.LogDebug(logger, exception, AttributeSerializer.SerializeMessage(attrs));
        }

        public static void LogDebug(this ILogger logger, Exception exception, string message, object attrs)
        {
            LoggerExtensions.LogDebug(logger, exception, AttributeSerializer.SerializeMessage(message, attrs));
        }

        public static void LogError(this ILogger logger, string msg, object attrs)
        {
            logger.LogError(AttributeSerializer.SerializeMessage(msg, attrs));
        }

        public static void LogError(this ILogger logger, Exception exception, object attrs)
        {
            LoggerExtensions.LogError(logger, exception, AttributeSerializer.SerializeMessage(attrs));
        }

        public static void LogError(this ILogger logger, Exception exception, string message, object attrs)
        {
            LoggerExtensions.LogError(logger, exception, AttributeSerializer.SerializeMessage(message, attrs));
        }

        public static void LogInformation(this ILogger logger, string msg, object attrs)
        {
            // Same shape as the other levels; the local only holds the combined text before it is
            // handed to the standard `LogInformation`.
            var LogString = AttributeSerializer.SerializeMessage(msg, attrs);
            logger.LogInformation(LogString);
        }

        public static void LogInformation(this ILogger logger, Exception exception, object attrs)
        {
            LoggerExtensions.LogInformation(logger, exception, AttributeSerializer.SerializeMessage(attrs));
        }

        public static void LogInformation(this ILogger logger, Exception exception, string message, object attrs)
        {
            LoggerExtensions.LogInformation(logger, exception, AttributeSerializer.SerializeMessage(message, attrs));
        }

        public static void LogTrace(this ILogger logger, string msg, object attrs)
        {
            logger.LogTrace(AttributeSerializer.SerializeMessage(msg, attrs));
        }

        public static void LogTrace(this ILogger logger, Exception exception, object attrs)
        {
            LoggerExtensions.LogTrace(logger, exception, AttributeSerializer.SerializeMessage(attrs));
        }

        public static void LogTrace(this ILogger logger, Exception exception, string message, object attrs)
        {
            LoggerExtensions.LogTrace(logger, exception, AttributeSerializer.SerializeMessage(message, attrs));
        }

        public static void LogWarning(this ILogger logger, string msg, object attrs)
        {
            logger.LogWarning(AttributeSerializer.SerializeMessage(msg, attrs));
        }

        public static void LogWarning(this ILogger logger, Exception exception, object attrs)
        {
            LoggerExtensions.LogWarning(logger, exception, AttributeSerializer.SerializeMessage(attrs));
        }

        public static void LogWarning(this ILogger logger, Exception exception, string message, object attrs)
        {
            LoggerExtensions.LogWarning(logger, exception, AttributeSerializer.SerializeMessage(message, attrs));
        }

        /////////// Without message

        public static void LogCritical(this ILogger logger, Exception exception)
        {
            // The standard extensions have no exception-only overload, so an empty message text is
            // passed. The exception still travels in the exception argument, where providers can
            // read it.
            LoggerExtensions.LogCritical(logger, exception, string.Empty);
        }

        public static void LogDebug(this ILogger logger, Exception exception)
        {
            LoggerExtensions.LogDebug(logger, exception, string.Empty);
        }

        public static void LogError(this ILogger logger, Exception exception)
        {
            LoggerExtensions.LogError(logger, exception, string.Empty);
        }

        public static void LogInformation(this ILogger logger, Exception exception)
        {
            LoggerExtensions.LogInformation(logger, exception, string.Empty);
        }

        public static void LogTrace(this ILogger logger, Exception exception)
        {
            LoggerExtensions.LogTrace(logger, exception, string.Empty);
        }

        public static void LogWarning(this ILogger logger, Exception exception)
        {
            LoggerExtensions.LogWarning(logger, exception, string.Empty);
        }
    }
}
