/// <summary>
/// Info button that, outside filtered realm builder mode, points its RealmViewHUDTrigger at the
/// summon-gate info panel or the general info panel depending on the building's tag. It skips the
/// base tag and status checks. It activates only when exactly one tile item is selected in the
/// current InputStateTileMapController.
/// </summary>
public class InfoDashboardButton : GUIDashboardButton
{
    public override bool ActivateForBuilding(GameData.BuildingInstance building)
    {
        if (Singleton<GameManager>.Exists() && Singleton<GameManager>.Instance.IsInRealmBuilderMode && !showDuringRealmBuilder)
        {
            return false;
        }
        RealmViewHUDTrigger hudTrigger = GetComponent<RealmViewHUDTrigger>();

        if (building != null && hudTrigger != null)
        {
            if (building.template.HasTag("summon_gate"))
            {
                hudTrigger.targetPanel = RealmViewHUDManager.Panels.SummonGateInfo;
            }
            else
            {
                hudTrigger.targetPanel = RealmViewHUDManager.Panels.Info;
            }
        }

        return (Singleton<InputManager>.Instance.CurrentStateController as InputStateTileMapController).SelectedTileItems().Count == 1;
    }
}
