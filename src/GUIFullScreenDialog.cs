/*
 * On Awake, resizes panel to the screen measured in the UIRoot's virtual units. Direction picks
 * the axes, or sets the height to 95% or 98% of the screen height, and an optional background
 * panel is sized to match.
 */
using UnityEngine;

public class GUIFullScreenDialog : ELNERO_MonoBehaviour
{
	public enum Direction
	{
		Horizontal,
		Vertical,
		Both,
		NinetyFivePercentHeight,
		NinetyEightPercentHeight
	}

	public UIWidget panel;
	public UIWidget bgpanel;
	public Direction direction = Direction.Both;

	protected override void Awake()
	{
		base.Awake();

		if (panel != null)
		{
			UIRoot uiRoot = panel.gameObject.GetComponentInParents<UIRoot>();
			if (uiRoot != null)
			{

				// The ratio converts pixels to UI units: a 2048x1536 screen with activeHeight 768
				// gives a ratio of 0.5 and a size of 1024x768.
				float ratio = uiRoot.activeHeight / (float)Screen.height;
				int screenWidth = Mathf.RoundToInt(Screen.width*ratio);
				int screenHeight = Mathf.RoundToInt(Screen.height*ratio);

				if (direction == Direction.Vertical || direction == Direction.Both)
				{
					if (panel.height != screenHeight)
					{
						panel.height = screenHeight;
					}
				}
				if (direction == Direction.NinetyFivePercentHeight)
				{
					// The result is truncated, not rounded: 768 * 0.95 = 729.6 becomes 729.
					int extraSize = (int)(screenHeight * 0.95f);
					if (panel.height != extraSize)
					{
						panel.height = extraSize;
					}
				}
				else if (direction == Direction.NinetyEightPercentHeight)
				{
					int extraSize = (int)(screenHeight * 0.98f);
					if (panel.height != extraSize)
					{
						panel.height = extraSize;
					}
				}
				if (direction == Direction.Horizontal || direction == Direction.Both)
				{
					if (panel.width != screenWidth)
					{
						panel.width = screenWidth;
					}
				}

				// extra offset size for background.
				if (direction != Direction.Both && bgpanel != null)
				{
					bgpanel.width = screenWidth + 2;
					bgpanel.height = screenHeight + 2;
				}
				else if(bgpanel != null)
				{
					bgpanel.width = 1;
					bgpanel.height = 1;
				}
			}
		}
	}
}
