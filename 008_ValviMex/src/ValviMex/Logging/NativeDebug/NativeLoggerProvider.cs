/*
 * Creates a NativeLogger for each requested category, and all of them share the single writer
 * given to the constructor.
 */
using Microsoft.Extensions.Logging;


namespace ValviMex.Logging.NativeDebug
{
  /// <summary>
  /// The alias lets logging configuration refer to this provider as Native.
  /// </summary>
  [ProviderAlias("Native")]
  public class NativeLoggerProvider : ILoggerProvider
  {
    private INativeConsoleWriter nativeLogger;

    public NativeLoggerProvider(INativeConsoleWriter nativeLogger)
    {
      this.nativeLogger = nativeLogger;
    }

    #region ILoggerProvider

    public ILogger CreateLogger(string name)
    {
      return new NativeLogger(name, nativeLogger);
    }

    public void Dispose()
    {
    }

    #endregion
  }
}
