/*
 * Shows a countdown and progress bar on a building for the build status held in state. After
 * Setup, it refreshes at most once a second from the building's remaining and total time for that
 * status.
 */
using UnityEngine;
using GameData;
using GarleVel.Utils;

public class HUDConstructionPopup : HUDPopup
{
	private HUDBuildBar progressBar;
	public BuildingInstance.Status state;
	
	private const float UPDATE_INTERVAL = 1.0f; // seconds
	private float lastUpdate = UPDATE_INTERVAL + 1f; // (ensures that the first update will always run)
	
	protected override int drawLayer
	{
		get
		{
			return base.drawLayer;
		}
	}

	public override void Setup(Building tile)
	{
		base.Setup(tile);
		
		progressBar = gameObject.GetComponent<HUDBuildBar>();
		
		UpdateProgressBar(tile);
	}

	private void UpdateProgressBar(Building tile)
	{
		float remainingSecs = tile.Data.GetRemainingTime(state);
		int totalSecs = tile.Data.GetTotalTime(state);

		// Rounding up keeps the bar visible through a fractional last second. For example, 0.2 s
		// left shows as 1 s, and the bar hides only at 0 or below.
		int roundedSeconds = Mathf.CeilToInt(remainingSecs);
		string time = TimeUtils.TimeDurationToString(roundedSeconds, " ");

		if (roundedSeconds <= 0)
		{
			if (progressBar.gameObject.activeSelf)
			{
				progressBar.gameObject.SetActive(false);
			}
		}
		else
		{
			if (!progressBar.gameObject.activeSelf)
			{
				progressBar.gameObject.SetActive(true);
			}
		}

		progressBar.TimeLabel.text = time;
		// The filled fraction is elapsed time over total time. For example, 30 of 120 seconds left
		// gives 0.75.
		progressBar.SetBarPercentage(1.0f - (remainingSecs / totalSecs));
	}
	
	public override void UpdateStatus(Building tile)
	{
		base.UpdateStatus(tile);
		
		lastUpdate += Time.deltaTime;
		if (lastUpdate > UPDATE_INTERVAL)
		{
			UpdateProgressBar(tile);
			lastUpdate = 0.0f;
		}
	}
}
