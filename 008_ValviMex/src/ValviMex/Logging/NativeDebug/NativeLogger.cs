/*
 * Formats each log entry and passes it to the injected writer method that matches its level,
 * tagged with the logger's category name.
 */
using Microsoft.Extensions.Logging;

using System;

namespace ValviMex.Logging.NativeDebug
{
  internal class NativeLogger : ILogger
  {
    private readonly string _name;
    private readonly INativeConsoleWriter nativeLogger;

    #region public

    public NativeLogger(string name, INativeConsoleWriter nativeLogger)
    {
      this._name = name;
      this.nativeLogger = nativeLogger;
    }

    #endregion

    #region ILogger

    public IDisposable BeginScope<TState>(TState state)
    {
      // Scopes are not supported, so any BeginScope call throws.
      throw new NotImplementedException("BeginScope is not implemented in NativeLogger");
    }

    public bool IsEnabled(LogLevel logLevel)
    {
      // Every level except None counts as enabled, and no further filtering happens here.
      return logLevel != LogLevel.None;
    }

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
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
      // Prefixes the level name, so a Warning with text "Disk low" becomes "Warning: Disk low".
      message = string.Format("{0}: {1}", logLevel, message);

      if (exception != null)
      {
        // Exception details follow the message after a blank line.
        message += Environment.NewLine + Environment.NewLine + exception.ToString();
      }

      // None has already returned above, and a level outside these six cases reaches no writer.
      switch (logLevel)
      {
        case LogLevel.Critical: nativeLogger.Critical(_name, message); break;
        case LogLevel.Debug: nativeLogger.Debug(_name, message); break;
        case LogLevel.Error: nativeLogger.Error(_name, message); break;
        case LogLevel.Information: nativeLogger.Information(_name, message); break;
        case LogLevel.Trace: nativeLogger.Trace(_name, message); break;
        case LogLevel.Warning: nativeLogger.Warning(_name, message); break;
      }
    }

    #endregion

  }
}
