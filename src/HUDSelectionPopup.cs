/*
 * Shows a selected building's name, level and crest. It can turn its level label into a countdown
 * to the building's removal time, refreshed about once a second while the timer is on.
 */
using UnityEngine;

public class HUDSelectionPopup : HUDPopup
{
	public ELNERO_UILabel nameTextMesh;
	public ELNERO_UILabel levelTextMesh;
	public UISprite crestSprite;

	private bool expiryTimer;
	private float lastUpdate = 0f;

	public void SetName(string name)
	{
		nameTextMesh.text = name;
	}
	
	public void SetLevel(int level)
	{
		levelTextMesh.text = string.Format(Localization.Get("common.level"), level);
	}
	
	public void SetCrest(string iconName)
	{
		crestSprite.spriteName = iconName;
		crestSprite.gameObject.SetActive(true);
	}
	
	public void ShowLevel(bool show)
	{
		levelTextMesh.gameObject.SetActive(show);
	}

	public override void CleanUp()
	{
		base.CleanUp();

		crestSprite.gameObject.SetActive(false);
		// Clearing the crest and the timer lets a pooled popup be reused without the last
		// building's crest or countdown.
		expiryTimer = false;
	}

	public void ShowExpiryTimer()
	{
		UpdateTimerText();
		levelTextMesh.gameObject.SetActive(true);
		expiryTimer = true;
	}

	private void UpdateTimerText()
	{
		// Gives the remaining whole seconds until removeAtTime by server time. The fraction is
		// dropped, so 90.7 s shows as 90.
		string textResult = string.Format("{0} {1}", 
		                                  LanguageManager.TryAndGetLocString("callToAction.expiry", null),
		                                  GarleVel.Utils.TimeUtils.TimeDurationToString((int)(tile.Data.removeAtTime - ServerTime.ServerNow).TotalSeconds, " "));
		
		levelTextMesh.text = textResult;

	}

	public override void UpdateStatus(Building tile)
	{
		base.UpdateStatus(tile);
		lastUpdate += Time.deltaTime;

		float UPDATE_INTERVALO = 1f;

		if (lastUpdate > UPDATE_INTERVALO && expiryTimer)
		{
			UpdateTimerText();
			lastUpdate = 0;
		}


		// Asks to be visible on every update. The IsShowing setter does nothing when the popup is
		// already active.
		IsShowing = ShouldShowPopup();
	}

	private bool ShouldShowPopup()
	{
		return true;
	}
}
