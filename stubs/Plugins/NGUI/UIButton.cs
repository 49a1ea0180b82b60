// NGUI stand-in: UIButton runs its onClick delegates when clicked while enabled; disabling it turns off its collider and greys it.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : UIButtonColor
{
	/// <summary>The button whose onClick delegates are running.</summary>
	public static UIButton current;

	public List<EventDelegate> onClick = new List<EventDelegate>();

	/// <summary>Enabled means the component is enabled and its collider (if any) is on.</summary>
	public override bool isEnabled
	{
		get
		{
			if (!enabled) return false;
			Collider col = GetComponent<Collider>();
			return col == null || col.enabled;
		}
		set
		{
			// Compares with this class's own state (collider or component), not an override's.
			Collider col = GetComponent<Collider>();
			if (col != null) {
				col.enabled = value;
				if (!value) {
					SetState(State.Disabled, false);
				} else if (mState == State.Disabled) {
					SetState(State.Normal, false);
				}
			} else {
				enabled = value;
			}
		}
	}

	protected override void OnEnable()
	{
		if (isEnabled) {
			if (mInitDone) SetState(State.Normal, true);
		} else {
			SetState(State.Disabled, true);
		}
	}

	/// <summary>Runs the onClick delegates with UIButton.current set to this button.</summary>
	protected virtual void OnClick()
	{
		if (current == null && isEnabled) {
			current = this;
			try {
				EventDelegate.Execute(onClick);
			} finally {
				current = null;
			}
		}
	}

	/// <summary>Shows the normal or disabled colour.</summary>
	public void UpdateColor(bool shouldBeEnabled, bool immediate)
	{
		if (tweenTarget == null) return;
		if (!mInitDone) OnInit();
		if (!shouldBeEnabled) {
			SetState(State.Disabled, immediate);
		} else if (mState == State.Disabled) {
			SetState(State.Normal, immediate);
		} else {
			UpdateColor(immediate);
		}
	}
}
