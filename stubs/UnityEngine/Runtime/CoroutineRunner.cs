// UnityEngine stand-in: the coroutine scheduler behind StartCoroutine (yields of null, WaitForSeconds, end of frame, fixed update, nested routines, AsyncOperation, WWW).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class CoroutineRunner
	{
		static readonly List<Coroutine> active = new List<Coroutine>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null) {
				Debug.LogError("StartCoroutine called with a null routine on " + owner.name);
				return null;
			}
			if (owner.destroyed || owner.owner == null || !owner.owner.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine();
			c.owner = owner;
			c.root = routine;
			c.methodName = methodName;
			c.stack.Push(routine);
			owner.coroutines.Add(c);
			active.Add(c);
			Advance(c);
			return c;
		}

		internal static void Remove(Coroutine c)
		{
			active.Remove(c);
			if (c.owner != null) {
				c.owner.coroutines.Remove(c);
			}
		}

		internal static void Advance(Coroutine c)
		{
			c.kind = WaitKind.Running;
			c.waitingOn = null;
			while (!c.finished) {
				IEnumerator top = c.stack.Peek();
				bool moved;
				try {
					moved = top.MoveNext();
				} catch (Exception e) {
					Fail(c, e);
					return;
				}
				if (c.finished) {
					return;
				}
				if (!moved) {
					c.stack.Pop();
					if (c.stack.Count == 0) {
						Finish(c);
						return;
					}
					continue;
				}
				object y = top.Current;
				IEnumerator nested = y as IEnumerator;
				if (nested != null) {
					c.stack.Push(nested);
					continue;
				}
				Coroutine child = y as Coroutine;
				if (child != null) {
					if (child.finished) {
						if (child.failed) {
							Fail(c, null);
							return;
						}
						if (!child.stopped) {
							continue;
						}
					}
					child.waiters.Add(c);
					c.kind = WaitKind.Coroutine;
					c.waitingOn = child;
					return;
				}
				c.waitingOn = y;
				if (y is WaitForSeconds) {
					c.kind = WaitKind.Seconds;
					c.resumeTime = Time.time + ((WaitForSeconds)y).seconds;
				} else if (y is WaitForEndOfFrame) {
					c.kind = WaitKind.EndOfFrame;
				} else if (y is WaitForFixedUpdate) {
					c.kind = WaitKind.FixedUpdate;
				} else if (y is AsyncOperation || y is WWW) {
					c.kind = WaitKind.Poll;
				} else {
					c.kind = WaitKind.NextFrame;
				}
				c.resumeFrame = Time.frameCount + 1;
				return;
			}
		}

		static void Finish(Coroutine c)
		{
			c.finished = true;
			Remove(c);
			foreach (Coroutine waiter in c.waiters.ToArray()) {
				if (!waiter.finished) {
					Advance(waiter);
				}
			}
			c.waiters.Clear();
		}

		static void Fail(Coroutine c, Exception e)
		{
			if (e != null) {
				Debug.LogException(e, c.owner);
			}
			c.failed = true;
			c.finished = true;
			c.stack.Clear();
			Remove(c);
			foreach (Coroutine waiter in c.waiters.ToArray()) {
				if (!waiter.finished) {
					Fail(waiter, null);
				}
			}
			c.waiters.Clear();
		}

		static bool Ready(Coroutine c, WaitKind phase)
		{
			switch (c.kind) {
			case WaitKind.NextFrame:
				return phase == WaitKind.NextFrame && Time.frameCount >= c.resumeFrame;
			case WaitKind.Seconds:
				return phase == WaitKind.NextFrame && Time.time >= c.resumeTime;
			case WaitKind.Poll:
				if (phase != WaitKind.NextFrame) {
					return false;
				}
				AsyncOperation op = c.waitingOn as AsyncOperation;
				if (op != null) {
					return op.isDone;
				}
				WWW www = c.waitingOn as WWW;
				return www == null || www.isDone;
			case WaitKind.EndOfFrame:
				return phase == WaitKind.EndOfFrame;
			case WaitKind.FixedUpdate:
				return phase == WaitKind.FixedUpdate;
			default:
				return false;
			}
		}

		// Resumes every coroutine whose wait is over for this point of the frame.
		internal static void RunPhase(WaitKind phase)
		{
			foreach (Coroutine c in active.ToArray()) {
				if (!c.finished && c.kind != WaitKind.Running && Ready(c, phase)) {
					Advance(c);
				}
			}
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			foreach (Coroutine c in owner.coroutines.ToArray()) {
				c.Stop();
			}
		}

		internal static void Reset()
		{
			foreach (Coroutine c in active.ToArray()) {
				c.finished = true;
				c.stopped = true;
			}
			active.Clear();
		}
	}
}
