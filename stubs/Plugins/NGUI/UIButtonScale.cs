// NGUI stand-in: UIButtonScale scales its target while the button is hovered or pressed.
using UnityEngine;

public class UIButtonScale : MonoBehaviour
{
	public Transform tweenTarget;
	public Vector3 hover = new Vector3(1.1f, 1.1f, 1.1f);
	public Vector3 pressed = new Vector3(1.05f, 1.05f, 1.05f);
	public float duration = 0.2f;

	Vector3 mScale;
	bool mStarted = false;

	void Start()
	{
		if (!mStarted) {
			mStarted = true;
			if (tweenTarget == null) tweenTarget = transform;
			mScale = tweenTarget.localScale;
		}
	}

	/// <summary>
	/// This stub always unhovers here; NGUI rechecks whether the object is still highlighted.
	/// </summary>
	void OnEnable() { if (mStarted) OnHover(false); }

	void OnDisable()
	{
		if (mStarted && tweenTarget != null) {
			TweenScale tc = tweenTarget.GetComponent<TweenScale>();
			if (tc != null) {
				tc.value = mScale;
				tc.enabled = false;
			}
		}
	}

	void OnPress(bool isPressed)
	{
		if (enabled) {
			if (!mStarted) Start();
			TweenScale.Begin(tweenTarget.gameObject, duration, isPressed ? Vector3.Scale(mScale, pressed) : mScale).method = UITweener.Method.EaseInOut;
		}
	}

	void OnHover(bool isOver)
	{
		if (enabled) {
			if (!mStarted) Start();
			TweenScale.Begin(tweenTarget.gameObject, duration, isOver ? Vector3.Scale(mScale, hover) : mScale).method = UITweener.Method.EaseInOut;
		}
	}
}
