using UnityEngine;

public class GUIDashboardButton : ELNERO_MonoBehaviour
{
	public delegate void OnClickDelegate(object sender, System.EventArgs args);

	public string activationTag;
	public UIButton button;
	public UISprite icon;
	public ELNERO_UILabel nameLabel;
	protected TweenAlpha alphaTween;
	protected TweenPosition posTween;
	protected TweenScale scaleTweenIn;

	private WaitForSeconds waitForClickBurndownSecs;
	private int clickCount = 0;

	public bool useClickBurndown = true;
	public float clickBurndownSecs = .5f;
	public bool showDuringConstruction;
	public bool showDuringRepair;
	public bool showDuringUpgrade = true;
	public bool showDuringRealmBuilder;

	private event OnClickDelegate dashboardOnClick;

	/// <summary>
	/// For backwards compatibility with code that relies on UITweener.OnFinished.
	/// </summary>
	public UITweener tween
	{
		get { return posTween; }
	}

	public bool IsClickable
	{
		// Clicks are allowed while 0 or 1 clicks are counted; the counter is incremented before
		// the subclasses check it.
		get { return clickCount <= 1; } //el cuando es 1 click o 0
		// Assigning false does nothing; only true resets the counter.
		set { if (value) clickCount = 0; }
	}

	public OnClickDelegate DashboardOnClick
	{
		get { return dashboardOnClick; }
		set { dashboardOnClick = value; }
	}

	public void Start()
	{
		// One WaitForSeconds is built here and reused; changing clickBurndownSecs after Start has
		// no effect.
		waitForClickBurndownSecs = new WaitForSeconds(clickBurndownSecs);
	}

	protected virtual void OnEnable()
	{
		// Makes sure the tweens exist before PlayOut, even if PlayIn never ran.
		alphaTween = NGUITools.AddMissingComponent<TweenAlpha>(gameObject);
		posTween = NGUITools.AddMissingComponent<TweenPosition>(gameObject);
		scaleTweenIn = NGUITools.AddMissingComponent<TweenScale>(gameObject);
		ResetBurndown();
	}

	protected virtual void OnDisable()
	{
		ResetBurndown();
	}

	public virtual void PlayIn(int finalY, float duration, float delay)
	{
		// Fade in.
		alphaTween = TweenAlpha.Begin(gameObject, duration, 1.0f);
		alphaTween.from = 0.0f;
		// The fade lasts 1.5 times the move, for example 0.3 s for a 0.2 s move.
		alphaTween.duration = 1.5f * duration;
		alphaTween.delay = delay;
		alphaTween.method = Singleton<Tweakables>.Instance.UI.dashboard.alphaTweenIn;

		// Move in from the current position at the left or bottom of the dashboard
		// (whichever edge is closer) toward the final position.
		Vector3 to = transform.localPosition;
		to.y = finalY;
		posTween = TweenPosition.Begin(gameObject, duration, to);
		posTween.method = Singleton<Tweakables>.Instance.UI.dashboard.posTweenIn;
		posTween.delay = delay;

		// "Pop" noticeably as we move in.
		scaleTweenIn = TweenScale.Begin(gameObject, duration * 1.5f, new Vector3(1.2f, 1.2f, 1.2f));
		scaleTweenIn.method = Singleton<Tweakables>.Instance.UI.dashboard.posTweenIn;
		scaleTweenIn.delay = delay;
		scaleTweenIn.style = UITweener.Style.Once;
		// The curve rises to full scale at 70% of the time and falls back to zero, so it drives a
		// single pop overshoot rather than the final size.
		scaleTweenIn.animationCurve = new AnimationCurve(
				new Keyframe(0.0f, 0.0f, 0.0f, 1.0f),
				new Keyframe(0.7f, 1.0f,   0.0f, 0.0f),
				new Keyframe(1.0f, 0.0f,   1.0f, 0.0f));
	}

	public virtual void PlayOut(float duration, float delay)
	{
		// Fading out takes half the move time, so the button is gone before it reaches its start
		// position.
		alphaTween.duration = 0.5f * duration;
		alphaTween.method = Singleton<Tweakables>.Instance.UI.dashboard.alphaTweenOut;
		alphaTween.PlayReverse();

		posTween.method = Singleton<Tweakables>.Instance.UI.dashboard.posTweenOut;
		posTween.duration = duration;
		posTween.PlayReverse();
	}

	public virtual bool ActivateForBuilding(GameData.BuildingInstance building)
	{
		// Ignore buildings that currently busy.
		if (building.IsRepairing && !showDuringRepair) 
		{
			return false;
		}
		
		if (Singleton<GameManager>.Exists() && Singleton<GameManager>.Instance.IsInRealmBuilderMode && !showDuringRealmBuilder) 
		{
			return false;
		}
		
		switch (building.status)
		{
		case GameData.BuildingInstance.Status.Constructing:
			if (!showDuringConstruction) 
			{
				return false;
			}
			break;
		case GameData.BuildingInstance.Status.Operating:
			break;
		case GameData.BuildingInstance.Status.Upgrading:
			if (!showDuringUpgrade) 
			{
				return false;
			}
			break;
		case GameData.BuildingInstance.Status.None:
		default:
			return false;
		}
		// Activate if the building has the tag required by this button.  
		return activationTag != null && activationTag != string.Empty && building.template.HasTag(activationTag);
	}

	public virtual void OnClick()
	{
		HandleClickBurndown();
		if (dashboardOnClick != null)
		{
			dashboardOnClick(this, null);
		}
	}

	System.Collections.IEnumerator DoClickBurnDown()
	{
		yield return waitForClickBurndownSecs;
		IsClickable = true;
	}

	/// <summary>
	/// Sometimes clicking on the same button repeatedly in a row can cause bad results because the UI won't have time to catch up.
	/// This function will block the ability to click the button till after a certain time has passed.
	/// This function should be called when the button finishes being clicked, it will block itself from the next click.
	/// </summary>
	private void HandleClickBurndown()
	{
		// Does not count when burndown is off or the button is inactive, and does not start a
		// second timer while one is running.
		if (!useClickBurndown || !IsClickable || !gameObject.activeInHierarchy || !enabled)
		{
			return;
		}

		++clickCount;
		StartCoroutine(DoClickBurnDown());
	}

	/// <summary>
	/// Reset click burn down and clears variables.
	/// </summary>
	private void ResetBurndown()
	{
		// Stopping by name only affects coroutines started by name; DoClickBurnDown is started
		// from its enumerator.
		StopCoroutine("DoClickBurnDown");
		IsClickable = true;
	}
}
