/*
 * Offers Trace, Dbg, Info, Warn, Error and Fatal in two forms each: a plain message, or a format
 * string with arguments. Every call is forwarded to one of two private Log overloads together with
 * the matching LogLevel. Start calls InitLogger once the component runs in a scene.
 */
using UnityEngine;

namespace Prisatix.Logger {

  public class Logger : MonoBehaviour {

    void Start() {
      InitLogger();
    }

    public void InitLogger() {
    }

    public void Trace(string message) {
      Log(LogLevel.TRACE, message);
    }

    /// <summary>
    /// params lets callers pass any number of values. With a single string argument, C# picks the
    /// plain-message overload instead, because the non-expanded form is the better match.
    /// </summary>
    public void Trace(string format, params object[] args) {
      Log(LogLevel.TRACE, format, args);
    }

    public void Dbg(string message) {
      Log(LogLevel.DEBUG, message);
    }

    public void Dbg(string format, params object[] args) {
      Log(LogLevel.DEBUG, format, args);
    }

    public void Info(string message) {
      Log(LogLevel.INFO, message);
    }

    public void Info(string format, params object[] args) {
      Log(LogLevel.INFO, format, args);
    }

    public void Warn(string message) {
      Log(LogLevel.WARN, message);
    }

    public void Warn(string format, params object[] args) {
      Log(LogLevel.WARN, format, args);
    }

    public void Error(string message) {
      Log(LogLevel.ERROR, message);
    }

    public void Error(string format, params object[] args) {
      Log(LogLevel.ERROR, format, args);
    }

    public void Fatal(string message) {
      Log(LogLevel.FATAL, message);
    }

    public void Fatal(string format, params object[] args) {
      Log(LogLevel.FATAL, format, args);
    }

    /// <summary>
    /// Both Log overloads have empty bodies, so none of the public methods produce output.
    /// </summary>
    private void Log(LogLevel level, string format, params object[] args) {
    }

    private void Log(LogLevel level, string message) {
    }
  }
}
