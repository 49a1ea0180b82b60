/// <summary>
/// Dashboard button shown for a single selected wall that, on click, extends the selection along
/// the wall's row and falls back to its column when the row adds nothing.
/// </summary>
public class SelectRowOfWallsDashboardButton : GUIDashboardButton
{
    private Building bldg;

    public override bool ActivateForBuilding( GameData.BuildingInstance building )
    {
       if (Singleton<GameManager>.Exists() &&
            Singleton<GameManager>.Instance.IsInRealmBuilderMode &&
            !showDuringRealmBuilder)
        {
            return false;
        }
        //if not exactly one building is selected
        if( ((InputStateTileMapController)Singleton<InputManager>.Instance.CurrentStateController).SelectedTileItems().Count != 1 )
        {
            return false;
        }

        if( building.template.HasTag( "wall" ) )
        {
            bldg = building.buildingTile;
            return true;
        }

        return false;
    }

    public override void OnClick()
    {
        base.OnClick();
        if( IsClickable == false ) { return; }

        if( bldg != null )
        {
            BaseBuildingInputStateController bbistc = ((BaseBuildingInputStateController)Singleton<InputManager>.Instance.CurrentStateController);

            bbistc.SelectRowOfWalls(bldg);

            // A count of one or less means the row selection found no other walls beside this one,
            // so the column is tried instead.
            if( bbistc.SelectedTileItems().Count <= 1 )
            {
                bbistc.SelectColumnOfWalls(bldg);
            }
        }
    }
}
