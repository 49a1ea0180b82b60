/*
 * On click, shows or hides the quest map singleton according to SetActive, and switches the input
 * game state to the quest map or to base building to match.
 */
using UnityEngine;

public class ActivateQuestManager : ELNERO_MonoBehaviour
{
	public bool SetActive = true;

	private void OnClick()
	{
		Singleton<QuestMap>.Instance.gameObject.SetActive(this.SetActive);
		if (this.SetActive)
		{
			Singleton<InputManager>.Instance.ChangeGameState(GameData.GameStates.quest_map, false);
		}
		else
		{
			Singleton<InputManager>.Instance.ChangeGameState(GameData.GameStates.tilemap_base_building, false);
		}
	}
}
