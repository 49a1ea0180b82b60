namespace Prisatix.Logger {

	/// <summary>
	/// Severity of a log message, from the most detailed to the most serious.
	/// </summary>
	public enum LogLevel {
		TRACE,
		DEBUG,
		INFO,
		WARN,
		ERROR,
		FATAL
	}
}
