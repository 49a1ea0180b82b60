using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GameData;

/// <summary>
/// The action dashboard under GUIManager, shown while a building of the home realm is selected.
/// Its child GUIDashboardButtons decide for themselves whether they serve the building; the ones
/// that do are laid out in a row and tweened in one after another. It also shows the building's
/// name, its warband crest and the current magic or bastion mode.
/// </summary>
public class BuildingSelectedDialog : ELNERO_MonoBehaviour
{
	public delegate void TweenDelegate(object sender, EventArgs args);

	private const string MAGIC_DEFENSIVE_KEY = "buildingselectionHUD.MagicBuildingDefensive";
	private const string MAGIC_OFFENSIVE_KEY = "buildingselectionHUD.MagicBuildingOffensive";
	private const string BASTION_FREEROAM_KEY = "buildingselectionHUD.BastionFreeRoam";
	private const string BASTION_PERIMETER_KEY = "buildingselectionHUD.BastionPerimeter";
	private const string BASTION_CLOSE_KEY = "buildingselectionHUD.BastionHold";

	public ELNERO_UILabel buildingNameLabel;
	public ELNERO_UILabel modeLabel;
	public UISprite warbandCrest;
	/// <summary>
	/// Local y the buttons rise from and the y they settle at; buttonSpacing is the distance
	/// between the centres of neighbouring buttons.
	/// </summary>
	public int hiddenY = -150;
	public int shownY = 0;
	public int buttonSpacing = 110;

	/// <summary>
	/// Called once every button of a Show has finished tweening in.
	/// </summary>
	public TweenDelegate onTweenInFinishedDelegate;

	private List<GUIDashboardButton> activeButtons = new List<GUIDashboardButton>();
	private BuildingInstance building;

	public List<GUIDashboardButton> ActiveButtons
	{
		get { return activeButtons; }
	}

	public BuildingInstance Building
	{
		get { return building; }
	}

	public void Show(BuildingInstance building)
	{
		// The tutorial lets the dashboard open only at the steps that want it.
		if (Singleton<FUXManager>.Exists() && !Singleton<FUXManager>.Instance.FUX_ShowSelectedBuildingHUD) {
			return;
		}

		this.building = building;
		gameObject.SetActive(true);
		StopAllCoroutines();
		Refresh();
	}

	public void Hide()
	{
		building = null;
		if (!gameObject.activeInHierarchy) {
			return;
		}

		StopAllCoroutines();
		Tweakables.UITweaks.DashboardItems tweaks = Singleton<Tweakables>.Instance.UI.dashboard;
		for (int i = 0; i < activeButtons.Count; i++) {
			activeButtons[i].PlayOut(tweaks.tweenDuration, 0f);
		}
		activeButtons.Clear();
		StartCoroutine(DeactivateAfter(tweaks.tweenDuration));
	}

	/// <summary>
	/// Asks every button again whether it serves the selected building (after something changed
	/// what the building offers, such as joining a guild) and lays the row out anew.
	/// </summary>
	public void Refresh()
	{
		if (building == null) {
			return;
		}

		activeButtons.Clear();
		GUIDashboardButton[] buttons = GetComponentsInChildren<GUIDashboardButton>(true);
		for (int i = 0; i < buttons.Length; i++) {
			bool active = buttons[i].ActivateForBuilding(building);
			buttons[i].gameObject.SetActive(active);
			if (active) {
				activeButtons.Add(buttons[i]);
			}
		}

		Tweakables.UITweaks.DashboardItems tweaks = Singleton<Tweakables>.Instance.UI.dashboard;
		float firstX = -0.5f * (activeButtons.Count - 1) * buttonSpacing;
		for (int i = 0; i < activeButtons.Count; i++) {
			activeButtons[i].transform.localPosition = new Vector3(firstX + i * buttonSpacing, hiddenY, 0f);
			activeButtons[i].PlayIn(shownY, tweaks.tweenDuration, i * tweaks.perButtonDelay);
		}

		if (buildingNameLabel != null) {
			buildingNameLabel.text = string.Format("{0} - {1}", building.template.ItemName, string.Format(Localization.Get("common.level"), building.level));
		}

		RefreshWarbandCrest();

		if (building.template.HasTag("magic_building")) {
			ShowMagicBuildingModeText();
		}
		else if (building.template.HasTag("bastion")) {
			ShowBastionBuildingModeText();
		}
		else if (modeLabel != null) {
			modeLabel.gameObject.SetActive(false);
		}

		// The fade of the last button lasts 1.5 times the move (GUIDashboardButton.PlayIn).
		StartCoroutine(FireTweenInFinished(1.5f * tweaks.tweenDuration + activeButtons.Count * tweaks.perButtonDelay));
	}

	/// <summary>
	/// Shows the crest of the selected barracks' warband; other buildings have none.
	/// </summary>
	public void RefreshWarbandCrest()
	{
		if (warbandCrest == null) {
			return;
		}

		WarbandInstance warband = null;
		if (building != null && building.template.HasTag("barracks")) {
			warband = PlayerDataManager.Instance.GetActiveRealm().UnitManager.GetBarracksWarband(building.id, true);
		}

		warbandCrest.gameObject.SetActive(warband != null && !string.IsNullOrEmpty(warband.icon));
		if (warband != null) {
			warbandCrest.spriteName = warband.icon;
		}
	}

	public void ShowMagicBuildingModeText()
	{
		if (modeLabel == null || building == null) {
			return;
		}

		modeLabel.gameObject.SetActive(true);
		modeLabel.text = Localization.Get(building.BuildingMode == BuildingMode.MAGIC_DEFENSIVE ? MAGIC_DEFENSIVE_KEY : MAGIC_OFFENSIVE_KEY);
	}

	public void ShowBastionBuildingModeText()
	{
		if (modeLabel == null || building == null) {
			return;
		}

		string key;
		switch (building.BuildingMode) {
		case BuildingMode.BASTION_CLOSE:
			key = BASTION_CLOSE_KEY;
			break;
		case BuildingMode.BASTION_RADIUS:
			key = BASTION_PERIMETER_KEY;
			break;
		default:
			key = BASTION_FREEROAM_KEY;
			break;
		}

		modeLabel.gameObject.SetActive(true);
		modeLabel.text = Localization.Get(key);
	}

	private IEnumerator FireTweenInFinished(float delay)
	{
		yield return new WaitForSeconds(delay);
		if (onTweenInFinishedDelegate != null) {
			onTweenInFinishedDelegate(this, EventArgs.Empty);
		}
	}

	private IEnumerator DeactivateAfter(float delay)
	{
		yield return new WaitForSeconds(delay);
		gameObject.SetActive(false);
	}
}
