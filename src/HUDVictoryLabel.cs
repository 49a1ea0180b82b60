/*
 * Each time the object is enabled, the label shows the defeat text if the battle star count is
 * zero and the victory text otherwise.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class HUDVictoryLabel : ELNERO_MonoBehaviour
{
	public string VictoryText = "Victory";
	public string DefeatText = "Defeat";
		
	private void OnEnable()
	{
		UILabel lbl = GetComponent<UILabel>();
		// Victory is when the star count is nonzero
		if (Singleton<BattleManager>.Instance.BattleStarCount == 0)
		{
			lbl.text = DefeatText;
		}
		else
		{
			lbl.text = VictoryText;
		}
	}
}
