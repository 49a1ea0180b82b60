using System;
using UnityEngine;

/// <summary>
/// A timer component that raises Expired once when millisecondsUntilExpiry of real time pass
/// without a ResetTimer or Poke. It does not restart by itself: a handler that wants the next
/// period calls ResetTimer. Start (also run by the engine when the component starts) arms it
/// from now; Stop disarms it until the next Start.
/// </summary>
public class WatchdogTimer : MonoBehaviour
{
	public int millisecondsUntilExpiry;

	public event EventHandler Expired;

	private bool running;
	private bool expired;
	private float expiryTime;

	public void Start()
	{
		running = true;
		ResetTimer();
	}

	public void Stop()
	{
		running = false;
	}

	/// <summary>
	/// Starts a full period from now and allows the next expiry.
	/// </summary>
	public void ResetTimer()
	{
		expiryTime = Time.realtimeSinceStartup + millisecondsUntilExpiry / 1000f;
		expired = false;
	}

	/// <summary>
	/// Signals activity: the period starts again from now.
	/// </summary>
	public void Poke()
	{
		ResetTimer();
	}

	private void Update()
	{
		if (!running || expired || Time.realtimeSinceStartup < expiryTime) {
			return;
		}

		expired = true;
		if (Expired != null) {
			Expired(this, EventArgs.Empty);
		}
	}
}
