// UnityEngine stand-in: MonoBehaviour, the base of game scripts: coroutines, Invoke timers and print; messages are called by the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool started;
		internal bool startQueued;
		internal readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal readonly List<InvokeTimer> invokes = new List<InvokeTimer>();

		public bool useGUILayout { get; set; }

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return CoroutineRunner.Start(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine(methodName, null);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			IEnumerator routine = Messages.CallForEnumerator(this, methodName, value);
			if (routine == null) {
				return null;
			}
			return CoroutineRunner.Start(this, routine, methodName);
		}

		public Coroutine StartCoroutine_Auto(IEnumerator routine)
		{
			return StartCoroutine(routine);
		}

		public void StopCoroutine(IEnumerator routine)
		{
			foreach (Coroutine c in coroutines.ToArray()) {
				if (c.root == routine) {
					c.Stop();
				}
			}
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null && routine.owner == this) {
				routine.Stop();
			}
		}

		public void StopCoroutine(string methodName)
		{
			foreach (Coroutine c in coroutines.ToArray()) {
				if (c.methodName == methodName) {
					c.Stop();
				}
			}
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine c in coroutines.ToArray()) {
				c.Stop();
			}
		}

		public void Invoke(string methodName, float time)
		{
			invokes.Add(new InvokeTimer(methodName, Time.time + time, -1f));
			Lifecycle.TrackInvokes(this);
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			invokes.Add(new InvokeTimer(methodName, Time.time + time, repeatRate));
			Lifecycle.TrackInvokes(this);
		}

		public void CancelInvoke()
		{
			invokes.Clear();
		}

		public void CancelInvoke(string methodName)
		{
			invokes.RemoveAll(i => i.methodName == methodName);
		}

		public bool IsInvoking()
		{
			return invokes.Count > 0;
		}

		public bool IsInvoking(string methodName)
		{
			return invokes.Exists(i => i.methodName == methodName);
		}

		public static void print(object message)
		{
			Debug.Log(message);
		}
	}

	internal sealed class InvokeTimer
	{
		internal readonly string methodName;
		internal float due;
		internal readonly float repeat;

		internal InvokeTimer(string methodName, float due, float repeat)
		{
			this.methodName = methodName;
			this.due = due;
			this.repeat = repeat;
		}
	}
}
