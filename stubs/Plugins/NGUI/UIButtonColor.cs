// NGUI stand-in: UIButtonColor tints its target widget with the normal, hover, pressed and disabled colours.
using UnityEngine;

public class UIButtonColor : UIWidgetContainer
{
	public enum State
	{
		Normal,
		Hover,
		Pressed,
		Disabled,
	}

	[SerializeField] GameObject mTweenTarget;

	/// <summary>The object whose widget is tinted; this object when none is set (the value NGUI's editor stores).</summary>
	public GameObject tweenTarget
	{
		get
		{
			if (mTweenTarget == null) mTweenTarget = gameObject;
			return mTweenTarget;
		}
		set { mTweenTarget = value; }
	}
	public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
	public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
	public Color disabledColor = Color.grey;
	public float duration = 0.2f;

	[System.NonSerialized] protected Color mStartingColor;
	[System.NonSerialized] protected Color mDefaultColor;
	[System.NonSerialized] protected bool mInitDone = false;
	[System.NonSerialized] protected UIWidget mWidget;
	[System.NonSerialized] protected State mState = State.Normal;

	/// <summary>The colour of the normal state (the target widget's colour when the button was set up).</summary>
	public Color defaultColor
	{
		get
		{
			if (!mInitDone) OnInit();
			return mDefaultColor;
		}
		set
		{
			if (!mInitDone) OnInit();
			mDefaultColor = value;
			State st = mState;
			mState = State.Disabled;
			SetState(st, false);
		}
	}

	public virtual bool isEnabled
	{
		get { return enabled; }
		set { enabled = value; }
	}

	protected virtual void Awake()
	{
		if (!mInitDone) OnInit();
	}

	protected virtual void OnInit()
	{
		mInitDone = true;
		// Only a UIWidget on the target is tinted in this stub; NGUI's UIButtonColor also reads
		// the starting colour from a Renderer's material or a Light, where this stub falls back to
		// white.
		mWidget = tweenTarget.GetComponent<UIWidget>();
		if (mWidget != null) {
			mDefaultColor = mWidget.color;
			mStartingColor = mDefaultColor;
		} else {
			mDefaultColor = Color.white;
			mStartingColor = Color.white;
		}
	}

	protected virtual void OnEnable()
	{
		if (!mInitDone) OnInit();
		SetState(State.Normal, true);
	}

	protected virtual void OnDisable()
	{
		if (mInitDone && tweenTarget != null) {
			SetState(State.Normal, true);
			TweenColor tc = tweenTarget.GetComponent<TweenColor>();
			if (tc != null) {
				tc.value = mDefaultColor;
				tc.enabled = false;
			}
		}
	}

	protected virtual void OnHover(bool isOver)
	{
		if (isEnabled) {
			if (!mInitDone) OnInit();
			if (tweenTarget != null) SetState(isOver ? State.Hover : State.Normal, false);
		}
	}

	protected virtual void OnPress(bool isPressed)
	{
		if (isEnabled && UICamera.currentTouch != null) {
			if (!mInitDone) OnInit();
			if (tweenTarget != null) SetState(isPressed ? State.Pressed : State.Normal, false);
		}
	}

	protected virtual void OnDragOut()
	{
		if (isEnabled) {
			if (!mInitDone) OnInit();
			if (tweenTarget != null) SetState(State.Normal, false);
		}
	}

	/// <summary>Changes the state and sets the target widget's colour for it (at once, or over the duration).</summary>
	public virtual void SetState(State state, bool instant)
	{
		if (!mInitDone) {
			mInitDone = true;
			OnInit();
		}
		if (mState == state) return;
		mState = state;
		UpdateColor(instant);
	}

	public void UpdateColor(bool instant)
	{
		if (tweenTarget == null) return;
		Color c;
		switch (mState) {
			case State.Hover: c = hover; break;
			case State.Pressed: c = pressed; break;
			case State.Disabled: c = disabledColor; break;
			default: c = mDefaultColor; break;
		}
		// Without a UIWidget the colour change is dropped here, whereas NGUI's TweenColor would
		// also tint a Renderer or a Light.
		UIWidget w = tweenTarget.GetComponent<UIWidget>();
		if (w == null) return;
		if (instant || duration <= 0f) {
			w.color = c;
			TweenColor tc = tweenTarget.GetComponent<TweenColor>();
			if (tc != null) tc.enabled = false;
		} else {
			TweenColor tc = UITweener.Begin<TweenColor>(tweenTarget, duration);
			tc.from = w.color;
			tc.to = c;
		}
	}
}
