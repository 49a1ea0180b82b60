/*
 * Stores inspector settings: a list of behaviours, a target enabled state and a reverse-on-disable
 * flag.
 */
using UnityEngine;

public class ActivateComponentOnEnable : ELNERO_MonoBehaviour
{
	public bool Enable = true;
	public bool DoReverseOnDisable = true;
	
	public Behaviour[] ComponentsToEnable;
	
	public new void OnEnable() {
	}
}
