using UnityEngine;

/// <summary>
/// Over a taunt building. In the player's own realm it is the crying taunt (CRY); tapping the
/// building shows the taunt. When the player views the realm of someone they might attack, it
/// names who left the taunt (DISPLAY_ATTACKER).
/// </summary>
public class HUDTauntCryPopup : HUDPopup
{
	public enum PopupMode
	{
		CRY,
		DISPLAY_ATTACKER
	}

	public GameObject cryLayer;
	public GameObject attackerLayer;
	public ELNERO_UILabel attackerLabel;

	private PopupMode mode;

	public static string PrefabName()
	{
		return "HUDTauntCryPopup";
	}

	public PopupMode Mode
	{
		get { return mode; }
		set {
			mode = value;
			Refresh();
		}
	}

	public override void Setup(Building tile)
	{
		base.Setup(tile);
		IsShowing = true;
		Refresh();
	}

	private void Refresh()
	{
		if (cryLayer != null) {
			cryLayer.SetActive(mode == PopupMode.CRY);
		}
		if (attackerLayer != null) {
			attackerLayer.SetActive(mode == PopupMode.DISPLAY_ATTACKER);
		}
		if (attackerLabel != null && mode == PopupMode.DISPLAY_ATTACKER && tile != null && tile.Data != null) {
			attackerLabel.text = GameData.TauntMessageHelper.GetTaunterName(tile.Data);
		}
	}
}
