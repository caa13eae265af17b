using Microsoft.Extensions.Logging;

namespace ValviMex.Logging.AppCenter.Crashes
{
    /// <summary>
    /// Creates loggers under the configuration alias "Crashes", and every logger shares the
    /// provider's single ICrashesInfoFactory. Dispose has nothing to release.
    /// </summary>
    [ProviderAlias("Crashes")]
    public class CrashesLoggerProvider : ILoggerProvider
    {
        private ICrashesInfoFactory _infoFactory;

        public CrashesLoggerProvider(ICrashesInfoFactory infoFactory)
        {
            _infoFactory = infoFactory;
        }

        public ILogger CreateLogger(string name)
        {
            return new CrashesLogger(name, _infoFactory);
        }

        public void Dispose() { }
    }
}
