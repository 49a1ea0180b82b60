/// <summary>
/// Popup that, when shown, sets two building sprites at level 1 for the active realm's faction: one
/// for the building found by the halfling tag set and one for the stronghold. GoToShop closes the
/// dialog state and opens the halfling shop panel.
/// </summary>
public class NewHalflingBuildingPopup : SpecialPopupDialogBox
{
    public UIBuildingSprite buildingSprite;
    public UIBuildingSprite strongholdSprite;

    public override void Show()
    {
        base.Show();        
        GameData.Faction faction = PlayerDataManager.Instance.GetActiveRealm().faction;

        GameData.BuildingTemplate template = ResourceManager.Instance.TemplateDatabase.LookupBuilding(faction, new string[] { "half_bldupg","lvl1", "halfling" });
        buildingSprite.SetSprite(template, 1);

        template = ResourceManager.Instance.TemplateDatabase.LookupBuilding(faction, new string[] { "stronghold" });
        strongholdSprite.SetSprite(template, 1);
   }

    public void GoToShop()
    {
        Button1Clicked();

        Singleton<DialogManager>.Instance.CancelCurrentState();
        
        Manager.Transition( RealmViewHUDManager.Panels.Shop_Halfling, RealmViewHUDManager.PanelActions.Show, true );
    }
}
