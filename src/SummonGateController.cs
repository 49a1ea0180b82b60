using System.Collections;
using UnityEngine;

/// <summary>
/// On the summon gate building: the effect shown when a tap claims the daily bonus, hidden again
/// after a delay, and the gate's shield art, intact or broken (the tutorial breaks it and the
/// player's tap restores it).
/// </summary>
public class SummonGateController : MonoBehaviour
{
	public GameObject DailyBonusClickEffect;
	public GameObject shieldIntact;
	public GameObject shieldBroken;

	public void DisableClickEffect(float delay)
	{
		StopAllCoroutines();
		StartCoroutine(DisableClickEffectLater(delay));
	}

	public void SetShieldBroken(bool broken)
	{
		if (shieldIntact != null) {
			shieldIntact.SetActive(!broken);
		}
		if (shieldBroken != null) {
			shieldBroken.SetActive(broken);
		}
	}

	private IEnumerator DisableClickEffectLater(float delay)
	{
		yield return new WaitForSeconds(delay);
		if (DailyBonusClickEffect != null) {
			DailyBonusClickEffect.SetActive(false);
		}
	}
}
