/*
 * Dashboard button that toggles a magic building between defensive and offensive mode.
 * ActivateForBuilding stores the building and syncs the icon and label to its current mode.
 * OnClick flips the mode through SetMagicBuildingMode, which also writes the mode back to the
 * building, updates range tweens on its tile and plays a sound. hasModeChanged is cleared on
 * activation and raised by each later mode set, and PlayOut reads it to mark the active realm
 * dirty when the button is dismissed.
 */
using UnityEngine;
public class MagicBuildingModeButton : GUIDashboardButton
{
    private const string ICON_OFFENSIVE = "BD_Offense";
    private const string ICON_DEFENSIVE = "BD_Defense";

    private const string LABEL_DEFENSIVE = "buildingselectionHUD.MagicBuildingDefensive";
    private const string LABEL_OFFENSIVE = "buildingselectionHUD.MagicBuildingOffensive";

    private GameData.BuildingInstance mBuilding = null;

    private BuildingSelectedDialog cachedBuildingSelectedDialog;

    public bool hasModeChanged = false;

    /// <summary>
    /// Returns false in realm builder mode unless showDuringRealmBuilder is set; otherwise the
    /// result comes from the base class.
    /// </summary>
    public override bool ActivateForBuilding( GameData.BuildingInstance building )
    {
        if (Singleton<GameManager>.Exists() &&
            Singleton<GameManager>.Instance.IsInRealmBuilderMode &&
            !showDuringRealmBuilder)
        {
            return false;
        }
        mBuilding = building;

        // Cache this component if we've not already
        if( cachedBuildingSelectedDialog == null )
        {
            // The lookup includes inactive children, so the dialog is found even while hidden; it
            // runs once and the result is reused by OnClick.
            cachedBuildingSelectedDialog = Singleton<GUIManager>.Instance.gameObject.GetComponentInChildren<BuildingSelectedDialog>(true);
        }

        // Called with the building's own mode, so previous and new mode match and no sound plays;
        // only the visuals and tweens are refreshed.
        SetMagicBuildingMode( mBuilding.BuildingMode );
        // SetMagicBuildingMode raises hasModeChanged on any call that passes its null checks, so
        // the flag must be cleared after this sync or every activation would count as a change.
        hasModeChanged = false;

        return base.ActivateForBuilding( building );
    }

    public override void PlayOut(float duration, float delay) {
        if (hasModeChanged) {
            // Runs before the base PlayOut, so a toggle made while the button was shown is saved
            // with high priority.
            PlayerDataManager.Instance.GetActiveRealm().MarkDirty(this, RealmChangedEventArgs.Priority.High);
        }
        base.PlayOut(duration, delay);
    }

    public override void OnClick()
    {
        if( IsClickable == false ) { return; }

        if( mBuilding != null )
        {
            // Defensive becomes offensive; offensive or any other mode becomes defensive. Both
            // branches refresh the dialog's mode text after the change.
            switch( mBuilding.BuildingMode )
            {
                case GameData.BuildingMode.MAGIC_DEFENSIVE:
                    SetMagicBuildingMode( GameData.BuildingMode.MAGIC_OFFENSIVE );
                    if( cachedBuildingSelectedDialog != null )
                    {
                        cachedBuildingSelectedDialog.ShowMagicBuildingModeText();
                    }
                    break;

                default:
                case GameData.BuildingMode.MAGIC_OFFENSIVE:
                    SetMagicBuildingMode( GameData.BuildingMode.MAGIC_DEFENSIVE );
                    if( cachedBuildingSelectedDialog != null )
                    {
                        cachedBuildingSelectedDialog.ShowMagicBuildingModeText();
                    }
                    break;
            }
        }
    }


    /// <summary>
    /// Sets the magic building mode visually on the button
    /// </summary>
    /// <param name="mode">Mode.</param>
    private void SetMagicBuildingMode( GameData.BuildingMode mode )
    {

        // If any of these is null nothing changes, not even the building's stored mode.
        if( mBuilding != null && icon != null && nameLabel != null)
        {
            switch( mode )
            {
                case GameData.BuildingMode.MAGIC_DEFENSIVE:
                    icon.spriteName = ICON_DEFENSIVE;
                    nameLabel.text = Localization.Get(LABEL_DEFENSIVE);
                    hasModeChanged = true;
                    break;

                default:
                case GameData.BuildingMode.MAGIC_OFFENSIVE:
                    icon.spriteName = ICON_OFFENSIVE;
                    nameLabel.text = Localization.Get(LABEL_OFFENSIVE);
                    hasModeChanged = true;
                    break;
            }

            // Changing the building mode updates tweens

            GameData.BuildingMode previousMode = mBuilding.BuildingMode;

            // The old mode is read just before this write, so the sound choice below can tell a
            // real toggle from a resync.
            mBuilding.BuildingMode = mode;
            // Defensive mode adds the range tweens, offensive adds them only for TEGU-faction
            // buildings, and any other case removes them; every branch needs a tile.
            if(mBuilding != null &&
            mBuilding.buildingTile != null &&
            mode == GameData.BuildingMode.MAGIC_DEFENSIVE )
            {
                mBuilding.buildingTile.AddTweenToBuildingsInRangeOfMagicBuilding();
            }
            else if(mBuilding != null &&
                    mBuilding.buildingTile != null &&
                    mBuilding.template.faction == GameData.Faction.TEGU &&
                    mode == GameData.BuildingMode.MAGIC_OFFENSIVE)
            {
                mBuilding.buildingTile.AddTweenToBuildingsInRangeOfMagicBuilding();
            }
            else if(mBuilding != null &&
                    mBuilding.buildingTile != null)
            {
                mBuilding.buildingTile.RemoveTweenToBuildingsInRangeOfMagicBuilding();
            }

            // For example, defensive to offensive plays the offensive sound, offensive to
            // defensive plays the shield sound, and an unchanged mode plays nothing.
            if(previousMode != mode && mBuilding != null && mBuilding.BuildingMode == GameData.BuildingMode.MAGIC_DEFENSIVE)
            {
                SoundManager.PlaySoundAndForget("global_magicbuilding_shield");
            }
            else if(previousMode != mode)
            {
                SoundManager.PlaySoundAndForget("global_magicbuilding_offensive");
            }
        }
    }
}
