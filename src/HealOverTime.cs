/*
 * Heals an entity over a fixed number of pulses by attaching a component, which destroys itself
 * once the heal is delivered or the target dies.
 */
using UnityEngine;
using System.Collections;
using GarleVel.Battle;

public class HealOverTime : ELNERO_MonoBehaviour {
	public static HealOverTime Add(GarleVel.Battle.ICombatEntity target, int heal, float duration, float pulseLength = 0.5f) {
		HealOverTime hot = target.GetGameObject().AddComponent<HealOverTime>();
		hot.target = target;
		hot.heal = heal;
		hot.pulseLength = pulseLength;
		hot.nextpulsetime = Time.time;
		
		// For example, 50 healing over 2 seconds at 0.5-second pulses gives 4 pulses of 12. That
		// heals 48 in the loop, and the remaining 2 is given right after.
		int pulses = (int)(duration / pulseLength);
		if (pulses < 1) {
			pulses = 1;
		}
		hot.pulses = pulses;
		hot.healTick = heal / pulses;
		hot.StartCoroutine(hot.DoHOT());
		return hot;
	}
	
	private int heal;
	private int healTick;
	private GarleVel.Battle.ICombatEntity target;
	private float nextpulsetime;
	private float pulseLength = 1f;
	private int pulses = 1;
	
	private IEnumerator DoHOT() {
		// In replay video playback the pulses still count down, but no healing is applied.
		bool shouldHeal = !(Singleton<GameManager>.Instance.CurrentState == GameData.GameStates.tilemap_replay_video);
		while(pulses > 0) {
			if(!target.IsAlive() || heal <= 0) {
				break;
			}
			if(shouldHeal) {
				target.Heal(Mathf.Min(heal, healTick));
			}
			heal -= healTick;
			pulses--;
			// Skipping the wait after the final pulse lets the leftover from integer division be
			// healed immediately.
			if(pulses > 0) {	//don't delay last tick
				nextpulsetime = Time.time + pulseLength;
				while(Time.time < nextpulsetime) {
					yield return null;
				}
			}
		}
		if(target.IsAlive() && heal > 0) {
			if(shouldHeal) {
				target.Heal(heal);
			}
		}
		Destroy (this);
	}
}
