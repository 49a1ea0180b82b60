// UnityEngine stand-in: coroutine and yield types (Coroutine, WaitForSeconds, WaitForEndOfFrame, WaitForFixedUpdate, AsyncOperation) run by the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Yield types hold only what the frame loop reads: a wait length, a load's done flag and
	/// progress, a coroutine's enumerator stack and wait state; Stop ends a coroutine once.
	/// </summary>
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public class AsyncOperation : YieldInstruction
	{
		internal bool done;
		internal float progressValue;
		bool allowActivation = true;
		internal Action onActivate;

		public bool isDone
		{
			get { return done; }
		}

		public float progress
		{
			get { return done ? 1f : progressValue; }
		}

		public int priority { get; set; }

		public bool allowSceneActivation
		{
			get { return allowActivation; }
			set { allowActivation = value; }
		}

		internal static AsyncOperation Completed()
		{
			AsyncOperation op = new AsyncOperation();
			op.done = true;
			op.progressValue = 1f;
			return op;
		}
	}

	internal enum WaitKind
	{
		Running,
		NextFrame,
		Seconds,
		Poll,
		EndOfFrame,
		FixedUpdate,
		Coroutine
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator root;
		internal string methodName;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal WaitKind kind;
		internal object waitingOn;
		internal float resumeTime;
		internal int resumeFrame;
		internal bool finished;
		internal bool failed;
		internal bool stopped;
		internal readonly List<Coroutine> waiters = new List<Coroutine>();

		internal Coroutine()
		{
		}

		internal void Stop()
		{
			if (finished) {
				return;
			}
			stopped = true;
			finished = true;
			stack.Clear();
			CoroutineRunner.Remove(this);
		}
	}
}
