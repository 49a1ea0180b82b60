// NGUI stand-in: UIProgressBar keeps a 0..1 value, shows it on its foreground widget and runs onChange when it changes.
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : UIWidgetContainer
{
	public static UIProgressBar current;

	public UIWidget foregroundWidget;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] protected float mValue = 1f;
	public int numberOfSteps = 0;

	/// <summary>The value, clamped to 0..1 (and snapped to the steps when there are any).</summary>
	public float value
	{
		get
		{
			if (numberOfSteps > 1) return Mathf.Round(mValue * (numberOfSteps - 1)) / (numberOfSteps - 1);
			return mValue;
		}
		set
		{
			float val = Mathf.Clamp01(value);
			if (mValue == val) return;
			float before = this.value;
			mValue = val;
			if (before != this.value) {
				ForceUpdate();
				if (current == null) {
					current = this;
					try {
						EventDelegate.Execute(onChange);
					} finally {
						current = null;
					}
				}
			}
		}
	}

	/// <summary>Shows the value on a filled foreground sprite (its fill amount); other widgets keep their look.</summary>
	public virtual void ForceUpdate()
	{
		UISprite sp = foregroundWidget as UISprite;
		if (sp != null && sp.type == UISprite.Type.Filled) sp.fillAmount = value;
	}

	protected void Start() { ForceUpdate(); }
}
