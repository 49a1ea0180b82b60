/*
 * Tab button for the battle control bars, linked to up to two other buttons. A click gives this
 * button its selected sprite and gives the others their regular one. It then shows this bar, hides
 * the others, scrolls the bar back to its start and tells GUIBattleState which controls are now
 * visible.
 */
using UnityEngine;

public class GUIBattleBarButton : ELNERO_MonoBehaviour
{
	public GUIBattleState.ControlsVisible type;
	public GUIBattleBarButton otherButton1;
	public GUIBattleBarButton otherButton2;
	public string regularSpriteName;
	public string selectedSpriteName;
	public GameObject thisBar;
	public GameObject otherBar1;
	public GameObject otherBar2;

	void OnClick()
	{
		base.GetComponent<ELNERO_UIButton>().tweenTarget.GetComponent<UISprite>().spriteName = this.selectedSpriteName;

		// These Unity object checks skip links that are unassigned, so a button can have fewer
		// than two partners.
		if (otherButton1)
		{
			otherButton1.GetComponent<ELNERO_UIButton>().tweenTarget.GetComponent<UISprite>().spriteName = otherButton1.regularSpriteName;
		}
		if (otherButton2)
		{
			otherButton2.GetComponent<ELNERO_UIButton>().tweenTarget.GetComponent<UISprite>().spriteName = otherButton2.regularSpriteName;
		}

		thisBar.gameObject.SetActive(true);

		if (otherBar1)
		{
			otherBar1.gameObject.SetActive(false);
		}
		if (otherBar2)
		{
			otherBar2.gameObject.SetActive(false);
		}

		// thisBar must have a UIScrollView among its children.
		thisBar.GetComponentInChildren<UIScrollView>().ResetPosition();

		// ControlsVisible.Nothing has the same value as Warband, so a button of that type takes
		// the Warband case.
		switch (type)
		{
			case GUIBattleState.ControlsVisible.Warband:
				Singleton<GUIBattleState>.Instance.WarbandVisibleCallback();
				break;
			case GUIBattleState.ControlsVisible.Spells:
				Singleton<GUIBattleState>.Instance.SpellVisibleCallback();
				break;
			case GUIBattleState.ControlsVisible.Mercs:
				Singleton<GUIBattleState>.Instance.MercVisibleCallback();
				break;
		}
	}
}
