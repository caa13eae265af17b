/*
 * Defines the sink that NativeLogger writes to, with one method per log level.
 */
namespace ValviMex.Logging.NativeDebug
{
  public interface INativeConsoleWriter
  {
    
    /// <summary>
    /// tag carries the logger category name, and line carries the formatted message.
    /// </summary>
    void Trace(string tag, string line);

    void Debug(string tag, string line);

    void Information(string tag, string line);

    void Warning(string tag, string line);

    void Error(string tag, string line);

    void Critical(string tag, string line);

  }
}
