/*
 * On click, asks the GameManager to switch to TargetGameState, passing a realm ID from an attached
 * GUIChangeGameStateHelper if there is one, or else from RealmID. For home-realm buttons, a
 * non-empty ID is first stored as the current home realm.
 */
using UnityEngine;
using GameData;

public class GUIChangeGameStateButton : ELNERO_MonoBehaviour
{
	public GameStates TargetGameState;
	public bool IsHomeRealm;
	public string RealmID = string.Empty;

	// need a way to turn off loading the screen for cheat skip clicking
	public bool ShowLoadingScreen = true; 

	private void OnClick()
	{
		if (Singleton<GameManager>.Instance != null)
		{
			string realmID;
			GUIChangeGameStateHelper helper = GetComponent<GUIChangeGameStateHelper>();
			if(helper)
			{
				realmID = helper.GetRealmID();
			}
			else
			{
				realmID = RealmID;
			}

			if (IsHomeRealm && realmID != string.Empty)
			{
				Singleton<GameManager>.Instance.CurrentHomeRealmId = realmID;
			} 

			Singleton<GameManager>.Instance.ChangeGameState(TargetGameState, realmID);
		}
	}
}
