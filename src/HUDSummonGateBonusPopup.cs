/*
 * Shows daily bonus progress as a label and a bar, refreshed from DailyBonusManager once per
 * updatePeriod of game time.
 */
using UnityEngine;
using GameData;
using GarleVel.Utils;


public class HUDSummonGateBonusPopup : HUDPopup
{
	private HUDBuildBar progressBar;
	/// <summary>
	/// Starting at 0 makes the first update refresh at once.
	/// </summary>
	private float nextUpdate = 0;
	private float updatePeriod = 1;

	public override void Setup(Building tile)
	{
		base.Setup(tile);
		progressBar = gameObject.GetComponent<HUDBuildBar>();
	}
	
	private void UpdateProgressBar()
	{
		int day = DailyBonusManager.Instance.GetCurrentDay();
		int totalDays = DailyBonusManager.Instance.GetNumDays();
		
		progressBar.TimeLabel.text = string.Format(Localization.Get("callToAction.dailyBonus"), day.ToString(), (string.Empty+totalDays));
		// Float maths avoids integer division. For example, day 3 of 7 fills about 0.43.
		progressBar.SetBarPercentage(1.0f*day / (1.0f*totalDays));
	}
	
	public override void UpdateStatus(Building tile)
	{
		base.UpdateStatus(tile);
		
		if (nextUpdate < Time.time)
		{
			UpdateProgressBar();
			nextUpdate = Time.time + updatePeriod;
		}
	}

}
