/*
 * Base for components that supply a realm ID to GUIChangeGameStateButton at click time.
 */
using UnityEngine;

public abstract class GUIChangeGameStateHelper : ELNERO_MonoBehaviour
{
	public abstract string GetRealmID();
}
