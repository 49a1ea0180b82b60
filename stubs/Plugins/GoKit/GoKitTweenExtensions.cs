// GoKit stand-in: GoKitTweenExtensions, the shortcut that tweens a material's colour.
using UnityEngine;

public static class GoKitTweenExtensions
{
	public static GoTween colorTo(this Material self, float duration, Color endValue)
	{
		return Go.to(self, duration, new GoTweenConfig().colorProp("color", endValue));
	}
}
