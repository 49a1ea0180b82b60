using System;
using System.Collections.Generic;

/// <summary>
/// Game-wide event bus keyed by the event-args type. FireEvent&lt;T&gt; calls every handler
/// subscribed for exactly T, in the order they subscribed. A handler may subscribe or
/// unsubscribe during a dispatch: the dispatch goes on over the handlers that were subscribed
/// when it started, skipping any removed meanwhile. Subscriptions are locked because some
/// owners unsubscribe from their finalizer (TechnologyManager), which runs on another thread.
/// </summary>
public static class Dispatcher
{
	public static class Event<T>
	{
		public delegate void Handler(object sender, T args);

		internal static readonly List<Handler> handlers = new List<Handler>();

		static Event()
		{
			lock (sync) {
				resets += delegate() { handlers.Clear(); };
			}
		}
	}

	private static readonly object sync = new object();
	private static Action resets;

	public static void Subscribe<T>(Event<T>.Handler handler)
	{
		if (handler == null) {
			return;
		}
		lock (sync) {
			Event<T>.handlers.Add(handler);
		}
	}

	public static void Unsubscribe<T>(Event<T>.Handler handler)
	{
		if (handler == null) {
			return;
		}
		lock (sync) {
			Event<T>.handlers.Remove(handler);
		}
	}

	public static void FireEvent<T>(object sender, T args)
	{
		Event<T>.Handler[] snapshot;
		lock (sync) {
			if (Event<T>.handlers.Count == 0) {
				return;
			}
			snapshot = Event<T>.handlers.ToArray();
		}

		for (int i = 0; i < snapshot.Length; i++) {
			bool stillSubscribed;
			lock (sync) {
				stillSubscribed = Event<T>.handlers.Contains(snapshot[i]);
			}
			if (stillSubscribed) {
				snapshot[i](sender, args);
			}
		}
	}

	public static void FireEvent<T>(object sender) where T : new()
	{
		FireEvent<T>(sender, new T());
	}

	/// <summary>
	/// Drops every subscription (the game restarts from scene 0 after this).
	/// </summary>
	public static void Reset()
	{
		lock (sync) {
			if (resets != null) {
				resets();
			}
		}
	}
}
