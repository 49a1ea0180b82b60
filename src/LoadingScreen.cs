using System;
using UnityEngine;

/// <summary>
/// Marked obsolete as an error, so any code that uses this type fails to compile.
/// </summary>
[Obsolete("Not used anymore", true)]
public class LoadingScreen : ELNERO_MonoBehaviour 
{
    public ELNERO_UILabel hintText;
    public ELNERO_UILabel titleText;
    public UISlider progressSlider;
    private int displayCount = 0;

    /// <summary>
    /// Minimum amount of time for which loading screen must be visible.
    /// </summary>
    public float minimumDisplayTime = 0.2f;

    /// <summary>
    /// Sets the loading progress.
    /// </summary>
    /// <param name="percent"></param>
    public void SetProgress(float percent)
    {
        
    }
	/// <summary>
	/// See MonoBehaviour.Awake
	/// </summary>
	protected override void Awake()
	{

		if (progressSlider != null)
		{
		    progressSlider.gameObject.SetActive(false);
		}
	}

    private void OnEnable()
    {
        if (hintText)
        {
            int strongholdLevel = 0;
            GameData.Faction currentFaction = GameData.Faction.ALL;

            // Without an active realm, tips fall back to level 0 and the ALL faction.
            if (PlayerDataManager.Exists() && PlayerDataManager.Instance.GetActiveRealm() != null)
            {
                strongholdLevel = PlayerDataManager.Instance.GetActiveRealm().data.GetStrongholdLevel();
                currentFaction = PlayerDataManager.Instance.GetActiveRealm().data.faction;
            }

            // if this is the first time we've shown load tips, attempt to use the one the load screen goes through
            if (displayCount == 0)
            {
                string loadingTip = TipManager.Instance.GetLastTip();
                if (string.IsNullOrEmpty(loadingTip))
                {
                    loadingTip = TipManager.Instance.GetGeneralTip(strongholdLevel, currentFaction);
                }
                hintText.text = loadingTip;
            }
            else
            {
                hintText.text = TipManager.Instance.GetGeneralTip(strongholdLevel, currentFaction);
            }

            displayCount++;
        }
    }

    public void SetTitle(string newTitle)
    {
        titleText.text = newTitle;
    }
}
