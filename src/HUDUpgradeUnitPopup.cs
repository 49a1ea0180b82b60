using GameData;

/// <summary>
/// Portrait and progress bar over the training center while a unit upgrade is being researched.
/// </summary>
public class HUDUpgradeUnitPopup : HUDPortraitProgressPopupBase
{
	private UnitTemplate unit;

	private TrainJob CurrentJob
	{
		get {
			if (tile == null || tile.Data == null) {
				return null;
			}
			return tile.Data.upgradeJob as TrainJob;
		}
	}

	protected override bool HasItem
	{
		get {
			return CurrentJob != null;
		}
	}

	protected override string GetSpriteName()
	{
		return IconMappings.UnitIcon(unit);
	}

	protected override void UpdateGraphicsProgressBar()
	{
		TrainJob job = CurrentJob;
		if (job != null) {
			unit = job.Template;
			remainingTime = job.RemainingTime;
			totalTime = job.UpgradeTime;
		}
		else {
			unit = null;
		}

		base.UpdateGraphicsProgressBar();
	}
}
