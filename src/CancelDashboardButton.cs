/// <summary>
/// Cancel button that appears only while the building is constructing or upgrading and is not
/// hidden by realm builder mode. It skips the base tag checks. A click starts the constructor's
/// cancel coroutine on BaseBuildingManager for the building stored at activation.
/// </summary>
public class CancelDashboardButton : GUIDashboardButton
{
	GameData.BuildingInstance mBuilding;

	public override bool ActivateForBuilding(GameData.BuildingInstance building)
	{
		if (Singleton<GameManager>.Exists() && Singleton<GameManager>.Instance.IsInRealmBuilderMode && !showDuringRealmBuilder)
		{
			return false;
		}
		if (building.status == GameData.BuildingInstance.Status.Constructing || building.status == GameData.BuildingInstance.Status.Upgrading)
		{
			mBuilding = building;
			return true;
		}
		return false;
	}

	public override void OnClick()
	{
		base.OnClick();
		if (!IsClickable)
		{
			return;
		}
		Singleton<BaseBuildingManager>.Instance.StartCoroutine(Singleton<BaseBuildingManager>.Instance.constructor.TryCancelWorkOnBuilding(mBuilding));
	}
}
