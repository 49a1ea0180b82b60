/*
 * Loads an image through CachedFile inside a coroutine and decodes it into a Texture2D. If a
 * texture is made, it is attached as a new child UITexture on this object's layer, drawn at this
 * widget's depth.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(UIWidget))]
public class DownloadUITexture : ELNERO_MonoBehaviour
{
	/// <summary>
	/// Has the image been loaded?
	/// </summary>
	[HideInInspector]
	public bool imageLoaded = false;
	
	UIWidget _widget;
    
	UIWidget widget
	{ 
		get 
		{
			if (_widget == null)
			{
				_widget = GetComponent<UIWidget>();
			}
			
			return _widget;
		}
	}
	
	/// <summary>
	/// Callers must start this as a coroutine. It yields one frame at a time until the cached file
	/// reports done.
	/// </summary>
	public IEnumerator SetImage(string imagePath)
    {
        Texture2D tex = null;
				
		CachedFile texFile = new CachedFile(imagePath);
		texFile.GetFile();
	
		while (! texFile.IsDone)
		{
			yield return null;
		}
		
		if (texFile.Data != null)
		{
			// The 4x4 size is only a starting size, because LoadImage resizes the texture to the
			// decoded image's dimensions.
			tex = new Texture2D(4, 4, TextureFormat.ARGB32, false);

			if (!tex.LoadImage(texFile.Data))
			{
				Debug.LogError(string.Format("Failed to load PNG image {0} with {1} data bytes", imagePath, texFile.Data.Length));
			}
		}
		else if (!string.IsNullOrEmpty(texFile.Error))
		{
			Debug.LogError (imagePath + " - " + texFile.Error);
		}
		else
		{
			Debug.LogError ("no data for cached file!");
		}
		
		if (tex != null)
		{
			GameObject go = new GameObject("BackgroundImage");
			UITexture uiTex = go.AddComponent<UITexture>();
			
			uiTex.shader = Shader.Find("Unlit/Transparent Colored");
			uiTex.mainTexture = tex;
			
			go.layer = this.gameObject.layer;
			
			go.transform.parent = this.transform;
			go.transform.LocalPRSReset();
			
			uiTex.depth = widget.depth;
			
			uiTex.MakePixelPerfect();
		}
		else
		{
			Debug.Log ("no texture");
		}
		
		// This is set at the end of every path, including failures, so it marks completion rather
		// than success.
		imageLoaded = true;
    }
}
