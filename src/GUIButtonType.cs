/*
 * Colors this object's UIButtonColor from the GUIManager palette entry whose buttonType matches.
 * This happens on Awake unless useLocalValue keeps the inspector colors, and ApplyButtonType can
 * also be called later.
 */
using UnityEngine;

public class GUIButtonType : ELNERO_MonoBehaviour
{
	public string buttonType;
	public bool useLocalValue;

	protected override void Awake()
	{
		base.Awake();

		if (!useLocalValue)
		{
			ApplyButtonType();
		}
	}

	public void ApplyButtonType()
	{
		UIButtonColor button = GetComponent<UIButtonColor>();
		GUIManager.ButtonColorInfo[] colorInfos = Singleton<GUIManager>.Instance.buttonColors;
		if (button != null && colorInfos != null)
		{
			foreach (GUIManager.ButtonColorInfo colorInfo in colorInfos)
			{
				// Every matching entry is applied in order, so with duplicates the last one wins;
				// disabledColor is set only when the component is a UIButton.
				if (colorInfo.buttonType == buttonType)
				{
					if (button.tweenTarget != null)
					{
						UIWidget widget = button.tweenTarget.GetComponent<UIWidget>();
						if (widget != null)
						{
							widget.color = colorInfo.colors.normal;
						}
					}
					button.hover = colorInfo.colors.hover;
					button.pressed = colorInfo.colors.pressed;
					UIButton uiButton = button as UIButton;
					if (uiButton != null)
					{
						uiButton.disabledColor = colorInfo.colors.disabled;
					}
				}
			}
		}
	}
}
