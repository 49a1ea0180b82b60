/*
 * Damages an entity in equal pulses over a duration by attaching a component to it. Add derives
 * the per-pulse amount and starts DoDOT. DoDOT hits once per pulse and then deals whatever is left
 * after the duration ends, before destroying the component.
 */
using UnityEngine;
using System.Collections;
using GarleVel.Battle;

public class DamageOverTime : ELNERO_MonoBehaviour {
	public static DamageOverTime Add(GarleVel.Battle.ICombatEntity target, int damage, float duration, float pulseLength = 1f) {
		return Add(target, null, damage, duration, pulseLength);
	}

	public static DamageOverTime Add(GarleVel.Battle.ICombatEntity target, GarleVel.Battle.ICombatEntity aggressor, int damage, float duration, float pulseLength = 1f) {
		DamageOverTime dot = target.GetGameObject().AddComponent<DamageOverTime>();
		dot.target = target;
		dot.aggressor = aggressor;
		dot.damage = damage;
		dot.endtime = Time.time + duration;
		dot.pulseLength = pulseLength;
		dot.nextpulsetime = Time.time;
		// At least one pulse is used. For example, 100 damage over 3 seconds at 1-second pulses
		// gives ticks of 33, and the amount left when the duration ends is dealt in one last hit.
		int pulses = (int)(duration / pulseLength);
		if (pulses < 1) {
			pulses = 1;
		}
		dot.damageTick = damage / pulses;
		dot.StartCoroutine(dot.DoDOT());
		return dot;
	}

	private int damage;
	private int damageTick;
	private GarleVel.Battle.ICombatEntity target;
	private GarleVel.Battle.ICombatEntity aggressor;
	private float endtime;
	private float nextpulsetime;
	private float pulseLength = 1f;

	private IEnumerator DoDOT() {
		// During replay video playback the pulses still run and damage is still counted down, but
		// no hits are dealt.
		bool shouldHit = !(Singleton<GameManager>.Instance.CurrentState == GameData.GameStates.tilemap_replay_video);
		while(Time.time < endtime) {
			if(!target.IsAlive() || damage <= 0) {
				break;
			}
			if(damage >= damageTick) {
				if(shouldHit) {
					target.Hit(damageTick, aggressor);
				}
				damage -= damageTick;
			}
			nextpulsetime = Time.time + pulseLength;
			while(Time.time < nextpulsetime) {
				yield return null;
			}
		}
		if(target.IsAlive() && damage > 0) {
			if(shouldHit) {
				target.Hit(damage, aggressor);
			}
		}
		Destroy (this);
	}
}
