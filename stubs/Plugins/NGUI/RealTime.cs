// NGUI stand-in: RealTime gives the frame clock without Time.timeScale (paused games keep UI animation going).
using UnityEngine;

public class RealTime : MonoBehaviour
{
	/// <summary>Seconds of unscaled frame time since start.</summary>
	public static float time { get { return Time.unscaledTime; } }

	/// <summary>This frame's step, not scaled by Time.timeScale.</summary>
	public static float deltaTime { get { return Time.unscaledDeltaTime; } }
}
