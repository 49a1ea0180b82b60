/*
 * On enable, renders the source camera into a new 1024x1024 texture shown by target; on disable,
 * destroys it and unhooks both.
 */
using UnityEngine;

public class FactionScreen : ELNERO_MonoBehaviour
{
	public Camera source;
	public UITexture target;

	RenderTexture renderTex;

	void OnEnable()
	{
		if (renderTex == null)
		{
			renderTex = new RenderTexture(1024, 1024, 0);
			target.mainTexture = source.targetTexture = renderTex;
		}
	}

	void OnDisable()
	{
		if (renderTex != null)
		{
			Destroy(renderTex);
			renderTex = null;
			target.mainTexture = source.targetTexture = null;
		}
	}
}
