using UnityEngine;

/// <summary>
/// Turns its object off every frame when the current platform is excluded by the mode.
/// </summary>
public class PlatformEnabled : ELNERO_MonoBehaviour
{
	public enum Mode
	{
		Exclusive,	// Disable on any of the given platforms
		Inclusive,	// Disable on all except the given platforms
	}

	public Mode mode = Mode.Exclusive;
	private bool canEnable = true;
	public RuntimePlatform[] affectedPlatforms;

	protected override void Awake()
	{
		base.Awake ();
		// Preprocess
		if (affectedPlatforms != null)
		{
			// Exclusive starts enabled and a platform match disables it. Inclusive starts disabled
			// and a match enables it.
			canEnable = mode == Mode.Exclusive;
			RuntimePlatform currentPlatform = UnityEngine.Application.platform;
			for (int i = 0, icnt = affectedPlatforms.Length; i < icnt; ++i)
			{
				if (currentPlatform == affectedPlatforms[i])
				{
					canEnable = mode == Mode.Inclusive;
					break;
				}
			}
		}
	}

	void Update()
	{
		if (!canEnable)
		{
			// Runs every frame, so the object is switched off again if something reactivates it.
			gameObject.SetActive(false);
		}
	}
}
