using System.Collections;
using UnityEngine;

/// <summary>
/// Base of the game's scripts. Adds a per-object debug log that is written only while
/// debugLoggingEnabled is set (subclasses switch it in their Awake).
/// </summary>
public class ELNERO_MonoBehaviour : MonoBehaviour
{
	public bool debugLoggingEnabled = false;

	protected virtual void Awake()
	{
	}

	/// <summary>
	/// Logs the message when debug logging is on. With arguments the message is a format string;
	/// without, it is written as it is, so text with braces is safe.
	/// </summary>
	public void debug(string fmt, params object[] args)
	{
		if (!debugLoggingEnabled) {
			return;
		}

		if (args != null && args.Length > 0) {
			Debug.Log(string.Format(fmt, args));
		} else {
			Debug.Log(fmt);
		}
	}

	/// <summary>
	/// StartCoroutine with a result, callable unqualified from the game's scripts (the extension
	/// form needs `this.`).
	/// </summary>
	public Coroutine<T> StartCoroutine<T>(IEnumerator routine)
	{
		return MonoBehaviorExt.StartCoroutine<T>(this, routine);
	}
}
