/*
 * Floats a collected-resource amount above a building. The label is tinted by resource type, then
 * Reset plays scale, rise and fade together and deactivates the object when the fade ends.
 * IsPlaying reports the object's active state, so it stays true from Reset until the fade
 * finishes. The resource must be set before Reset, because setting it fixes the colour and fade
 * target that Reset uses.
 */
using UnityEngine;

public class HUDResourcesCollected : ELNERO_MonoBehaviour
{
	public const string ironiteEffectLow = "IroniteTapEffectLow";
	public const string ironiteEffectMed = "IroniteTapEffectMed";
	public const string ironiteEffectHigh = "IroniteTapEffectHigh";
	public const string goldEffectLow = "GoldTapEffectLow";
	public const string goldEffectMed = "GoldTapEffectMid";
	public const string goldEffectHigh = "GoldTapEffectHigh";


	public ELNERO_UILabel textMesh;
	public TweenScale scaleTweener;
	public TweenPosition positionTweener;

	private GoTween alphaTweener;

	private int mAmount;
	private GameData.ResourceCurrency mResource;
	private Color resourceColor;

	private GoTweenConfig alphaTweenConfig = new GoTweenConfig(); // cache the alphatween config
	
	public int amount
	{
		get
		{
			return mAmount;
		}
		set
		{
			mAmount = value;
			
			if (textMesh != null)
			{
				textMesh.text = mAmount.ToString();
			}
		}
	}

	public GameData.ResourceCurrency resource
	{
		get
		{
			return mResource;
		}
		set
		{
			mResource = value;
			Init();
		}
	}

	private void Init()
	{
		if (textMesh != null)
		{
			// Gold is yellow, ironite green and crystal magenta. Any other value logs a warning
			// and uses white.
			switch (resource)
			{
				case GameData.ResourceCurrency.GOLD:
					{
						resourceColor = Color.yellow;
					}
					break;
				case GameData.ResourceCurrency.IRONITE:
					{
						resourceColor = Color.green;
					}
					break;
				case GameData.ResourceCurrency.CRYSTAL:
					{
						resourceColor = new Color(1f, 0f, 1f);
					}
					break;
				default:
					{
						Debug.LogWarning("Resource not set!");
						resourceColor = Color.white;
					}
					break;
			}
		}
		
		textMesh.color = resourceColor;

		SetAlphaTweenConfig(textMesh.color);
	}

	private void SetAlphaTweenConfig(Color targetColor)
	{
		// The fade target is the same colour at zero alpha, so the tween fades the label out.
		// Clearing first keeps repeated resource changes from stacking colour properties on the
		// cached config.
		var initialColor = new Color(targetColor.r, targetColor.g, targetColor.b, 0f);
		alphaTweenConfig.clearProperties();
		alphaTweenConfig.setEaseType(GoEaseType.Linear).setIterations(1).colorProp("color", initialColor);
	}
	
	public void Reset()
	{
		NGUITools.SetActive(gameObject, true);

		float duration = Singleton<Tweakables>.Instance.HUDPopup.amountCollectedDuration;
		float positionFrom = Singleton<Tweakables>.Instance.HUDPopup.amountCollectedFromY;
		float positionTo = Singleton<Tweakables>.Instance.HUDPopup.amountCollectedToY;
		float scaleFrom = Singleton<Tweakables>.Instance.HUDPopup.amountCollectedStartScale;
		float scaleTo = Singleton<Tweakables>.Instance.HUDPopup.amountCollectedEndScale;

		if (scaleTweener != null)
		{
			scaleTweener.duration = duration;
			scaleTweener.from = new Vector3(scaleFrom, scaleFrom, scaleFrom);
			scaleTweener.to = new Vector3(scaleTo, scaleTo, scaleTo);
			// Each run restarts both NGUI tweens from start and end values read fresh from
			// Tweakables.
			scaleTweener.ResetToBeginning();
			scaleTweener.PlayForward();
		}
		
		if (positionTweener != null)
		{
			positionTweener.duration = duration;
			positionTweener.from.y = positionFrom;
			positionTweener.to.y = positionTo;
			positionTweener.ResetToBeginning();
			positionTweener.PlayForward();
		}
		
		// Restores the opaque colour, because the previous fade left the label transparent.
		textMesh.color = resourceColor;

		// When the fade completes, the object deactivates, and that is what ends IsPlaying.
		alphaTweener = new GoTween(textMesh, duration, alphaTweenConfig, (a) => {
			NGUITools.SetActive(gameObject, false);
		});
		Go.addTween(alphaTweener);
	}

	public bool IsPlaying()
	{
		return gameObject.activeSelf;
	}
}
