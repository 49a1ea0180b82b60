using GameData;

/// <summary>
/// Portrait and progress bar over the magic academy while a spell upgrade is being researched.
/// </summary>
public class HUDUpgradeSpellPopup : HUDPortraitProgressPopupBase
{
	private SpellTemplate spell;

	private SpellUpgradeJob CurrentJob
	{
		get {
			if (tile == null || tile.Data == null) {
				return null;
			}
			return tile.Data.upgradeJob as SpellUpgradeJob;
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
		return IconMappings.SpellIcon(spell);
	}

	protected override void UpdateGraphicsProgressBar()
	{
		SpellUpgradeJob job = CurrentJob;
		if (job != null) {
			spell = job.Template;
			remainingTime = job.RemainingTime;
			totalTime = job.UpgradeTime;
		}
		else {
			spell = null;
		}

		base.UpdateGraphicsProgressBar();
	}
}
