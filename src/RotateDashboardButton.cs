/// <summary>
/// Dashboard button that rotates a multi-wall selection around the selected building's tile.
/// </summary>
public class RotateDashboardButton : GUIDashboardButton
{
    private TileItem pivot;

    public override bool ActivateForBuilding( GameData.BuildingInstance building )
    {
        if (Singleton<GameManager>.Exists() &&
            Singleton<GameManager>.Instance.IsInRealmBuilderMode &&
            !showDuringRealmBuilder)
        {
            return false;
        }
        pivot = building.tile;

        // Only a selection of several walls can be rotated
        var selected = ((InputStateTileMapController)Singleton<InputManager>.Instance.CurrentStateController).SelectedTileItems();
        // Needs two or more selected items, all of them walls; any item that is not a Building
        // counts as a non-wall.
        return selected.Count > 1 && selected.Find(item => !(item is Building) || !((Building)item).HasTag("wall")) == null;
    }

    public override void OnClick()
    {
        base.OnClick();
        if( IsClickable == false ) { return; }

        ((BaseBuildingInputStateController)Singleton<InputManager>.Instance.CurrentStateController).RotateSelectedTiles( pivot );
    }
}
