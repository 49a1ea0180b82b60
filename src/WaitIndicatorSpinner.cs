/*
 * Spins a wait indicator by cycling a color pattern around UI widgets. Awake sets the starting
 * colors, OnEnable restarts timing, and Update shifts the colors one widget per step.
 */
using UnityEngine;

public class WaitIndicatorSpinner : ELNERO_MonoBehaviour {
	public UIWidget[] spinElements;
	public Color[] colorCycle;

	int colorIndex = 0;

	public float spinTime = 1f;
	float stepTime;
	float lastStep;

	protected override void Awake ()
	{
		base.Awake ();

		if (colorCycle.Length != spinElements.Length) {
			Debug.LogError ("Should have the same number of colors as elements");
			return;
		}

		for (int i = 0, iMax = spinElements.Length; i < iMax; i++) {
			spinElements [i].color = colorCycle [i];
		}
	}

	void OnEnable()
	{
		colorIndex = 0;
		// A full rotation takes spinTime, so 1 second over 4 elements gives a step every 0.25
		// seconds.
		stepTime = spinTime/spinElements.Length;
		lastStep = Time.time;
	}

	void Update()
	{
		float timeSinceLastStep = Time.time - lastStep;

		if (timeSinceLastStep > stepTime) {
			for (int i = 0, iMax = spinElements.Length; i < iMax; i++) {
				// With colorIndex 1 and 4 elements, color 0 goes to element 1 and color 3 wraps to
				// element 0.
				spinElements [(i + colorIndex) % spinElements.Length].color = colorCycle [i];
			}

			colorIndex = (colorIndex + 1) % spinElements.Length;
			lastStep = Time.time;
		}
	}
}
