/*
 * Deactivates its object at start when whether FUXManager exists equals DisableIfFuxExists.
 */
using UnityEngine;

public class FUXDisableIfFUX : ELNERO_MonoBehaviour {

	public bool DisableIfFuxExists = true;

	public void Start() {
		if(Singleton<FUXManager>.Exists() == DisableIfFuxExists) {
			gameObject.SetActive(false);
		}
	}
}
