/*
 * Supplies the key-value properties that CrashesLogger attaches to each tracked error, and a null
 * result is tolerated.
 */
using System.Collections.Generic;

namespace ValviMex.Logging.AppCenter.Crashes
{
    public interface ICrashesInfoFactory
    {
        Dictionary<string, string> GetCrashesInfo();
    }
}
