/*
 * Sends log lines to the Android system log, mapping each level to the Log method of matching
 * severity under the given tag.
 */
using Android.Util;
using ValviMex.Logging.NativeDebug;

namespace AlvoRia.Droid.Services
{
    public class NativeConsoleWriter : INativeConsoleWriter
    {
        #region Methods
        public void Critical(string tag, string line)
        {
            // Critical maps to Wtf, the highest Android severity.
            Log.Wtf(tag, line);
        }

        public void Debug(string tag, string line)
        {
            Log.Debug(tag, line);
        }

        public void Error(string tag, string line)
        {
            Log.Error(tag, line);
        }

        public void Information(string tag, string line)
        {
            Log.Info(tag, line);
        }

        public void Trace(string tag, string line)
        {
            // Trace maps to Verbose, the lowest Android level.
            Log.Verbose(tag, line);
        }

        public void Warning(string tag, string line)
        {
            Log.Warn(tag, line);
        }
        #endregion
    }
}
