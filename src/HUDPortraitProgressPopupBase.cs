using UnityEngine;


/// <summary>
/// HUD portrait progress popup base - to be used for recruit, research, upgrade unit, upgrade spell, etc.
/// </summary>
public abstract class HUDPortraitProgressPopupBase : HUDPopup
{
	/// <summary>
	/// Shared by portrait popups for recruit, research, upgrades and similar jobs. Shown only while
	/// HasItem holds; the bar is refreshed every 1 s, or every 0.1 s for jobs under 60 s.
	/// </summary>
	protected HUDBuildBar progressBar;

	private float lastUpdate = 0;

	public ELNERO_Sprite border;
	public ELNERO_Sprite portrait;
	public tk2dSprite bg;

	protected float remainingTime;
	protected float totalTime;

	protected override int drawLayer
	{
		get
		{
			return base.drawLayer;
		}
	}

	protected override void Awake()
	{
		base.Awake();

		if (bg != null)
		{
			// The background sits one layer below the other popup sprites so the portrait draws on
			// top of it.
			bg.SortingOrder = drawLayer - 1;
		}
	}
    
	public override void Setup(Building tile)
	{
		base.Setup(tile);
		
		progressBar = gameObject.GetComponent<HUDBuildBar>();

		if (HasItem)
		{
			UpdateGraphicsProgressBar();
			IsShowing = true;
		}

		if (bg != null)
		{
			// The background stays hidden until the portrait first becomes visible, when
			// EnableRenderers turns it back on.
			bg.GetComponent<Renderer>().enabled = false;
		}
		portrait.BecameVisible = EnableRenderers;
	}

	/// <summary>
	/// Enables bg's renderer.
	/// </summary>
	private void EnableRenderers()
	{
		// this might be a hack, for some reason setting the renderers' enable states
		// wasn't being respected until after the OnBecameVisible callbacks were executed.

		if (bg != null)
		{
			bg.GetComponent<Renderer>().enabled = true;
		}

		// Unhooks itself, so the background is enabled only once per Setup.
		portrait.BecameVisible = null;
	}
	
	protected abstract bool HasItem
	{
		get;
	}

	protected abstract string GetSpriteName();

	protected virtual void UpdateGraphicsProgressBar()
	{
		if (HasItem)
		{
			portrait.SetSprite(GetSpriteName());

			if (bg != null)
			{
				//To set the background to correct one at time of recruit or research call.
				bg.SetSprite(GUIUnitCard.GetBackgroundForFaction(Singleton<BaseBuildingManager>.Instance.CurrentRealm.faction));
			}
		}
			
		int roughSeconds = Mathf.CeilToInt(remainingTime);
		string time = GarleVel.Utils.TimeUtils.TimeDurationToString(roughSeconds, " ");

		if (roughSeconds <= 0)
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
		// Clamped to 0–1 because the remaining time can exceed the total or drop below zero.
		progressBar.SetBarPercentage(Mathf.Clamp(1.0f - (remainingTime / totalTime), 0, 1.0f));
	}
	
	protected virtual void Cleanup()
	{
		IsShowing = false;	
	}
	
	/// <summary>
	/// Called by message name from the pool or on destroy; the name differs from HUDPopup.CleanUp,
	/// which is a separate method.
	/// </summary>
	private void OnReturnedToObjectPool()
	{
		Cleanup();
	}
	
	private void OnDestroyed()
	{
		Cleanup();
	}
	
	public override void UpdateStatus(Building tile)
	{
		base.UpdateStatus(tile);
		
		if (HasItem)
		{
			IsShowing = true;
			lastUpdate += Time.deltaTime;
			
			// If this research will complete in less than a minuted, we want to update
			// progress bar more frequently so it doesn't look jumpy.
			float UPDATE_INTERVAL = 1.0f;
			
			// Short jobs update ten times a second; a 30 s job would jump about 3% per one-second
			// step.
			if (totalTime < 60.0f)
			{
				UPDATE_INTERVAL = 0.1f;
			}

			if (lastUpdate > UPDATE_INTERVAL)
			{
				UpdateGraphicsProgressBar();
				lastUpdate = 0;
			}
		}
		else
		{
			IsShowing = false;
		}
	}
}
