using System.Collections;
using UnityEngine;

/// <summary>
/// Starts coroutines with a result (Coroutine&lt;T&gt;) on a MonoBehaviour.
/// </summary>
public static class MonoBehaviorExt
{
	public static Coroutine<T> StartCoroutine<T>(this MonoBehaviour obj, IEnumerator routine)
	{
		return new Coroutine<T>(obj, routine);
	}

	/// <summary>
	/// The form called without a type argument, as in
	/// `Coroutine&lt;bool&gt; r = MonoBehaviorExt.StartCoroutine(owner, routine);`: the result type
	/// comes from the Coroutine&lt;T&gt; it is assigned to, and the routine starts on that
	/// assignment.
	/// </summary>
	public static PendingCoroutine StartCoroutine(MonoBehaviour obj, IEnumerator routine)
	{
		return new PendingCoroutine(obj, routine);
	}

	public class PendingCoroutine
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;

		internal PendingCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			this.routine = routine;
		}
	}
}
