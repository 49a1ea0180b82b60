/*
 * Gives a lazily created singleton, Instance, whose level-named methods each pass their matching
 * LogLevel to one private Log method. GetLogger and CreateLogger ignore the name and return the
 * same static Logger. Log's body has no statements, so these calls produce no output.
 */
namespace Prisatix.Logger {

  public class LogManager {
    public bool EnableLogging;

    private static LogManager _logManager = null;
    /// <summary>
    /// Made with new rather than AddComponent, so it is not attached to any GameObject and Unity
    /// calls none of its methods, such as Start.
    /// </summary>
    private static Logger _logger = new Logger();

    public static LogManager Instance {
      get {
        if (_logManager == null) {
          _logManager = new LogManager();
        }
        return _logManager;
      }
    }

    /// <summary>
    /// logName is ignored, so every name gets the same shared Logger.
    /// </summary>
    public Logger GetLogger(string logName) {
      return _logger;
    }

    public Logger CreateLogger(string logName) {
      return _logger;
    }

    public void Trace(string logName, string message) {
      Log(logName, LogLevel.TRACE, message);
    }

    public void Dbg(string logName, string message) {
      Log(logName, LogLevel.DEBUG, message);
    }

    public void Info(string logName, string message) {
      Log(logName, LogLevel.INFO, message);
    }

    public void Warn(string logName, string message) {
      Log(logName, LogLevel.WARN, message);
    }

    public void Error(string logName, string message) {
      Log(logName, LogLevel.ERROR, message);
    }

    public void Fatal(string logName, string message) {
      Log(logName, LogLevel.FATAL, message);
    }

    private void Log(string logName, LogLevel level, string message) {
    }
  }
}
