using System.Collections;
using UnityEngine;

/// <summary>
/// A coroutine with a result. It runs the routine on the owner like any coroutine, passing the
/// routine's waits (null, WaitForSeconds, other coroutines, ...) to the scheduler, and stops at
/// the first value of type T the routine yields; that value is Value. A guard's
/// `yield return false` therefore ends the routine with false. Value stays default(T) when the
/// routine ends without yielding a T, or is cancelled. Wait for `coroutine` before reading Value.
/// </summary>
public class Coroutine<T>
{
	public Coroutine coroutine;

	private T value;
	private bool cancelled;
	private MonoBehaviour owner;

	public T Value
	{
		get { return value; }
	}

	internal Coroutine(MonoBehaviour owner, IEnumerator routine)
	{
		this.owner = owner;
		coroutine = owner.StartCoroutine(InternalRoutine(routine));
	}

	/// <summary>
	/// Stops the routine where it is; Value keeps what it had (default(T) if nothing was yielded).
	/// </summary>
	public void Cancel()
	{
		if (cancelled) {
			return;
		}
		cancelled = true;
		if (owner != null && coroutine != null) {
			owner.StopCoroutine(coroutine);
		}
	}

	private IEnumerator InternalRoutine(IEnumerator routine)
	{
		while (!cancelled && routine.MoveNext()) {
			object yielded = routine.Current;
			if (yielded is T) {
				value = (T)yielded;
				yield break;
			}
			yield return yielded;
		}
	}

	/// <summary>
	/// The untyped MonoBehaviorExt.StartCoroutine(owner, routine) becomes a Coroutine&lt;T&gt;
	/// where it is assigned; the routine starts there, before anything else runs.
	/// </summary>
	public static implicit operator Coroutine<T>(MonoBehaviorExt.PendingCoroutine pending)
	{
		return new Coroutine<T>(pending.owner, pending.routine);
	}
}
