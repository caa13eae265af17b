/*
 * Tests the logging providers. AnalyticsLoggerProvider and CrashesLoggerProvider, attached to one
 * LoggerFactory, record into static TrackedEvents and TrackedErrors lists. Each test clears these
 * lists first. The "AppCenter" collection keeps the tests that share them from running in
 * parallel. A third test checks that the native debug logger formats lines and writes them through
 * an INativeConsoleWriter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ValviMex.Logging.AppCenter;
using ValviMex.Logging.AppCenter.Analytics;
using ValviMex.Logging.AppCenter.Crashes;
using ValviMex.Logging.NativeDebug;
using Xunit;

namespace ValviMex.Tests
{
    [Collection("AppCenter")]
    public class LoggingTests
    {
        private class InfoFactory : ICrashesInfoFactory
        {
            /// <summary>
            /// Each crash report also gets these entries, shown by "Device" in every error's
            /// properties.
            /// </summary>
            public Dictionary<string, string> GetCrashesInfo() => new Dictionary<string, string> { { "Device", "Pixel" } };
        }

        private class ConsoleWriter : INativeConsoleWriter
        {
            public List<string> Lines { get; } = new List<string>();
            /// <summary>
            /// Records each call as level letter, tag and line, so tests can compare whole strings.
            /// </summary>
            public void Trace(string tag, string line) => Lines.Add($"T {tag} {line}");
            public void Debug(string tag, string line) => Lines.Add($"D {tag} {line}");
            public void Information(string tag, string line) => Lines.Add($"I {tag} {line}");
            public void Warning(string tag, string line) => Lines.Add($"W {tag} {line}");
            public void Error(string tag, string line) => Lines.Add($"E {tag} {line}");
            public void Critical(string tag, string line) => Lines.Add($"C {tag} {line}");
        }

        [Fact]
        public void AppCenterExtensions_ReachAnalyticsAndCrashes()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackedEvents.Clear();
            Microsoft.AppCenter.Crashes.Crashes.TrackedErrors.Clear();
            // Every log call reaches both providers: analytics records each one as an event, and
            // crashes only records calls carrying an exception.
            using var factory = new LoggerFactory(new ILoggerProvider[] { new AnalyticsLoggerProvider(), new CrashesLoggerProvider(new InfoFactory()) });
            var logger = factory.CreateLogger("Test");

            // The second argument is an attribute object whose properties become event properties,
            // so ProductId is "12".
            logger.LogInformation("DeviceConnected", new { ProductId = "12" });
            var exception = new InvalidOperationException("boom");
            logger.LogError(exception, "WriteFailed", new { Parameter = "7" });

            var tracked = Microsoft.AppCenter.Analytics.Analytics.TrackedEvents;
            Assert.Equal("DeviceConnected", tracked[0].Name);
            Assert.Equal("12", tracked[0].Properties["ProductId"]);
            Assert.Equal("WriteFailed", tracked[1].Name);

            var error = Assert.Single(Microsoft.AppCenter.Crashes.Crashes.TrackedErrors);
            Assert.Same(exception, error.Exception);
            Assert.Equal("7", error.Properties["Parameter"]);
            // The message is kept under the key "Message§§", beside the attributes and the
            // InfoFactory entries.
            Assert.Equal("WriteFailed", error.Properties["Message§§"]);
            Assert.Equal("Pixel", error.Properties["Device"]);
        }

        [Fact]
        public void Loggers_WithoutMessageOrAttributes_FallBack()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackedEvents.Clear();
            Microsoft.AppCenter.Crashes.Crashes.TrackedErrors.Clear();
            using var factory = new LoggerFactory(new ILoggerProvider[] { new AnalyticsLoggerProvider(), new CrashesLoggerProvider(new InfoFactory()) });
            var logger = factory.CreateLogger("Test");

            logger.LogWarning("plain text");
            logger.LogInformation(new Exception("e"), new { Only = "attrs" });
            logger.LogError(new Exception("x"), "no attributes");

            var tracked = Microsoft.AppCenter.Analytics.Analytics.TrackedEvents;
            // A plain message becomes the event name with null properties. An attribute object
            // with no message is named "AnalyticsLogger:Unknown", and a message without attributes
            // keeps its text as name.
            Assert.Equal(new[] { "plain text", "AnalyticsLogger:Unknown", "no attributes" }, tracked.Select(e => e.Name));
            Assert.Null(tracked[0].Properties);
            var errors = Microsoft.AppCenter.Crashes.Crashes.TrackedErrors;
            // Both calls with an exception are recorded as errors. Traced here, the message key
            // appears only when attributes are present, so the second error holds just "Device".
            Assert.Equal(new[] { "Only", "Device" }, errors[0].Properties.Keys);
            Assert.Equal(new[] { "Device" }, errors[1].Properties.Keys);
        }

        [Fact]
        public void NativeLogger_WritesLevelPrefixedLinesThroughTheConsoleWriter()
        {
            var writer = new ConsoleWriter();
            using var factory = LoggerFactory.Create(builder =>
            {
                builder.Services.AddSingleton<INativeConsoleWriter>(writer);
                // The writer is registered as a singleton so that the logger added with AddDebug
                // writes through it, at every level from Trace up.
                builder.SetMinimumLevel(LogLevel.Trace).AddDebug();
            });
            var logger = factory.CreateLogger("Ble");

            logger.LogWarning("Disk low");
            logger.LogCritical(new Exception("boom"), "Failed");

            Assert.Equal("W Ble Warning: Disk low", writer.Lines[0]);
            // The logger writes "Level: message" after the writer's letter and tag. A critical
            // entry then adds two newlines and the exception's text.
            Assert.StartsWith("C Ble Critical: Failed" + Environment.NewLine + Environment.NewLine + "System.Exception: boom", writer.Lines[1]);
        }
    }
}
