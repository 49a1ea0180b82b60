// NGUI stand-in: UIToggle, an on/off switch; a click flips it, and a group keeps one toggle on.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : UIWidgetContainer
{
	public static UIToggle current;

	public int group = 0;
	public bool startsActive = false;
	public bool optionCanBeNone = false;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	static readonly List<UIToggle> mList = new List<UIToggle>();

	bool mIsActive = true;
	bool mStarted = false;

	public bool value
	{
		get { return mStarted ? mIsActive : startsActive; }
		set
		{
			if (!mStarted) {
				startsActive = value;
			} else if (group == 0 || value || optionCanBeNone) {
				Set(value);
			}
		}
	}

	void OnEnable() { if (!mList.Contains(this)) mList.Add(this); }

	void OnDisable() { mList.Remove(this); }

	void Start()
	{
		if (!mStarted) {
			mIsActive = !startsActive;
			mStarted = true;
			Set(startsActive);
		}
	}

	void OnClick()
	{
		if (enabled) value = !value;
	}

	void Set(bool state)
	{
		if (!mStarted) {
			mIsActive = state;
			startsActive = state;
			return;
		}
		if (mIsActive == state) return;
		if (group != 0 && state) {
			UIToggle[] all = mList.ToArray();
			for (int i = 0; i < all.Length; ++i) {
				UIToggle cb = all[i];
				if (cb != this && cb.group == group) cb.Set(false);
			}
		}
		// Unlike NGUI, the stub shows the new state on no check sprite or animation; only the
		// value and onChange change.
		mIsActive = state;
		if (current == null) {
			UIToggle tog = current;
			current = this;
			try {
				EventDelegate.Execute(onChange);
			} finally {
				current = tog;
			}
		}
	}
}
