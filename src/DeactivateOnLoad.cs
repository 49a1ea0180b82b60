using UnityEngine;

/// <summary>
/// Deactivates its game object on load.
/// </summary>
public class DeactivateOnLoad : ELNERO_MonoBehaviour 
{
	// Use this for initialization
	void Start () 
	{
		// Start runs once, after Awake and OnEnable on this object.
		gameObject.SetActive(false);
	}
}
