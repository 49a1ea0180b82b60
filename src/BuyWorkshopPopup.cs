/// <summary>
/// Offered by ChangeWatcher after the player has paid several times to free up a worker; its
/// button opens the workers' shop.
/// </summary>
public class BuyWorkshopPopup : SpecialPopupDialogBox
{
	public void GoToShop()
	{
		Button1Clicked();

		Singleton<DialogManager>.Instance.CancelCurrentState();

		Manager.Transition(RealmViewHUDManager.Panels.Shop_Workers, RealmViewHUDManager.PanelActions.Show, true);
	}
}
