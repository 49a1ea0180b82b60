/*
 * Dashboard button that cycles a selected bastion building through three defense modes: perimeter
 * (radius), hold position (close) and free roam (follow). ActivateForBuilding stores the building,
 * finds the BuildingSelectedDialog once, and sets the icon and label from the building's current
 * mode. Each click moves the building to the next mode and asks the dialog to redraw its mode
 * text. Modes are written straight into the building, but the active realm is marked dirty only
 * when the button plays out. Several clicks during one selection therefore lead to a single
 * high-priority MarkDirty.
 */
using UnityEngine;

public class BastionDefenseModeButton : GUIDashboardButton
{
	GameData.BuildingInstance mBuilding;

	BuildingSelectedDialog cachedBuildingSelectedDialog = null;

	public bool hasModeChanged = false;

	///Button Icons
	private const string ICON_FREEROAM = "BD_freeroam";
	private const string ICON_PERIMETER = "BD_holdperimeter";
	private const string ICON_CLOSE = "BD_holdposition";

	///Button Label
	private const string LABEL_FREEROAM = "buildingselectionHUD.BastionFreeRoam";
	private const string LABEL_PERIMETER = "buildingselectionHUD.BastionPerimeter";
	private const string LABEL_CLOSE = "buildingselectionHUD.BastionHold";

	public override bool ActivateForBuilding(GameData.BuildingInstance building)
	{
		if (Singleton<GameManager>.Exists() && Singleton<GameManager>.Instance.IsInRealmBuilderMode && !showDuringRealmBuilder)
		{
			return false;
		}
		mBuilding = building;
		if (cachedBuildingSelectedDialog == null)
		{
			cachedBuildingSelectedDialog = Singleton<GUIManager>.Instance.gameObject.GetComponentInChildren<BuildingSelectedDialog>(true);
		}
		// Reapplying the stored mode updates the icon and label, but it also sets hasModeChanged,
		// so the next line clears that flag because nothing has actually changed yet.
		SetBastionDefenseMode(mBuilding.BuildingMode);
		hasModeChanged = false;
		return base.ActivateForBuilding(building);
	}

	public override void PlayOut(float duration, float delay)
	{
		// Only a selection in which the mode really changed marks the realm dirty, once rather
		// than once per click.
		if (hasModeChanged)
		{
			PlayerDataManager.Instance.GetActiveRealm().MarkDirty(this, RealmChangedEventArgs.Priority.High);
		}
		base.PlayOut(duration, delay);
	}

	public override void OnClick()
	{
		if (!IsClickable)
		{
			return;
		}
		if (mBuilding != null)
		{
			// Cycle order is RADIUS to CLOSE to FOLLOW and back to RADIUS; any unlisted mode falls
			// to the default branch and becomes RADIUS.
			switch (mBuilding.BuildingMode)
			{
			case GameData.BuildingMode.BASTION_RADIUS:
				SetBastionDefenseMode(GameData.BuildingMode.BASTION_CLOSE);
				if (cachedBuildingSelectedDialog != null)
				{
					/// this is neccessary, since the original text doesn't get refreshed while using this button
					cachedBuildingSelectedDialog.ShowBastionBuildingModeText();
				}
				break;
			case GameData.BuildingMode.BASTION_CLOSE:
				SetBastionDefenseMode(GameData.BuildingMode.BASTION_FOLLOW);
				if (cachedBuildingSelectedDialog != null)
				{
					/// this is neccessary, since the original text doesn't get refreshed while using this button
					cachedBuildingSelectedDialog.ShowBastionBuildingModeText();
				}
				break;
			case GameData.BuildingMode.BASTION_FOLLOW:
			default:
				SetBastionDefenseMode(GameData.BuildingMode.BASTION_RADIUS);
				if (cachedBuildingSelectedDialog != null)
				{
					/// this is neccessary, since the original text doesn't get refreshed while using this button
					cachedBuildingSelectedDialog.ShowBastionBuildingModeText();
				}
				break;
			}
		}
	}

	private void SetBastionDefenseMode(GameData.BuildingMode mode)
	{
		// If the building, icon or label is missing, nothing is changed, including the building's
		// own mode.
		if (mBuilding != null && icon != null && nameLabel != null)
		{
			switch (mode)
			{
			case GameData.BuildingMode.BASTION_CLOSE:
				icon.spriteName = ICON_CLOSE;
				nameLabel.text = Localization.Get(LABEL_CLOSE);
				hasModeChanged = true;
				break;
			case GameData.BuildingMode.BASTION_RADIUS:
				icon.spriteName = ICON_PERIMETER;
				nameLabel.text = Localization.Get(LABEL_PERIMETER);
				hasModeChanged = true;
				break;
			case GameData.BuildingMode.BASTION_FOLLOW:
			default:
				icon.spriteName = ICON_FREEROAM;
				nameLabel.text = Localization.Get(LABEL_FREEROAM);
				hasModeChanged = true;
				break;
			}
			// An unlisted mode shows the free-roam icon and label but is still stored exactly as
			// passed.
			mBuilding.BuildingMode = mode;
		}
	}
}
