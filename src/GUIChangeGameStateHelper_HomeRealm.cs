/*
 * Supplies the GameManager's current home realm ID, or an empty string when no GameManager
 * instance exists.
 */
using UnityEngine;

public class GUIChangeGameStateHelper_HomeRealm : GUIChangeGameStateHelper
{
	public override string GetRealmID()
	{
		if (Singleton<GameManager>.Instance)
		{
			return Singleton<GameManager>.Instance.CurrentHomeRealmId;
		}

		return string.Empty;
	}
}
