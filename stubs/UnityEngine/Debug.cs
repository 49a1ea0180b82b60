// UnityEngine stand-in: Debug, logging to the console and raising Application.logMessageReceived; debug drawing draws nothing.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Messages print to standard output with a bracketed type prefix, none for plain logs, and
	/// only exception stack traces are printed; each message then goes to Application.RaiseLog, and
	/// the context arguments are ignored.
	/// </summary>
	public enum LogType
	{
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4
	}

	public static class Debug
	{
		static readonly object consoleLock = new object();

		/// <summary>
		/// Always true here, whereas Unity reports false outside development builds.
		/// </summary>
		public static bool isDebugBuild
		{
			get { return true; }
		}

		internal static void Write(LogType type, string message, string stackTrace)
		{
			lock (consoleLock) {
				string prefix = type == LogType.Log ? "" : "[" + type + "] ";
				Console.WriteLine(prefix + message);
				if (type == LogType.Exception && !string.IsNullOrEmpty(stackTrace)) {
					Console.WriteLine(stackTrace);
				}
			}
			Application.RaiseLog(message, stackTrace ?? "", type);
		}

		static string Text(object message)
		{
			return message == null ? "Null" : message.ToString();
		}

		public static void Log(object message)
		{
			Write(LogType.Log, Text(message), null);
		}

		public static void Log(object message, Object context)
		{
			Log(message);
		}

		public static void LogFormat(string format, params object[] args)
		{
			Log(string.Format(format, args));
		}

		public static void LogWarning(object message)
		{
			Write(LogType.Warning, Text(message), null);
		}

		public static void LogWarning(object message, Object context)
		{
			LogWarning(message);
		}

		public static void LogWarningFormat(string format, params object[] args)
		{
			LogWarning(string.Format(format, args));
		}

		public static void LogError(object message)
		{
			Write(LogType.Error, Text(message), Environment.StackTrace);
		}

		public static void LogError(object message, Object context)
		{
			LogError(message);
		}

		public static void LogErrorFormat(string format, params object[] args)
		{
			LogError(string.Format(format, args));
		}

		public static void LogException(Exception exception)
		{
			LogException(exception, null);
		}

		public static void LogException(Exception exception, Object context)
		{
			if (exception == null) {
				return;
			}
			Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace);
		}

		public static void DrawLine(Vector3 start, Vector3 end)
		{
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color)
		{
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir, Color color)
		{
		}

		public static void Break()
		{
		}
	}
}
