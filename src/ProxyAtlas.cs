/*
 * Presents a tk2d sprite collection as an NGUI atlas. RegenerateSpriteDefinitions keeps each
 * sprite whose material is absent or uses the proxy material's texture, and gives each one a
 * rectangle taken from its vertex positions divided by the texel size. The atlas owns
 * spriteMaterial and destroys it along with itself.
 */
using System.Collections.Generic;

using UnityEngine;


public partial class ProxyAtlas : UIAtlas
{
	/// <summary>
	/// Keeps the source tk2d definition next to the NGUI rectangle.
	/// </summary>
	public class PossiblyRotatedSpriteData : UISpriteData
	{
		public tk2dSpriteDefinition tkData;
	}

	public tk2dSpriteCollectionData collection;

	public void RegenerateSpriteDefinitions()
	{
		tk2dSpriteDefinition[] spriteDefs = collection.inst.spriteDefinitions;
		Texture tex = this.spriteMaterial.mainTexture;

		var spriteList = new List<UISpriteData>();
		for (int i=0, end=spriteDefs.Length; i < end; ++i)
		{
			tk2dSpriteDefinition spriteDef = spriteDefs[i];
			// A sprite with a null material is kept, not skipped.
			if (spriteDef.material != null && spriteDef.material.mainTexture != tex)
				continue; // if it has a material, it must use the same texture as our proxy material.

			var spriteData = new PossiblyRotatedSpriteData();
			Rect rect = GetSpritePixelBounds(spriteDef);
			// Casting truncates toward zero (12.7 becomes 12). Abs keeps width and height
			// non-negative when a negative texel size flips min and max.
			spriteData.SetRect((int)rect.x, (int)rect.y,
			                   Mathf.Abs((int)rect.width), Mathf.Abs((int)rect.height));
			spriteData.name = spriteDef.name;
			spriteData.tkData = spriteDef;

			spriteList.Add(spriteData);
		}

		// The whole list is replaced, so sprites dropped from the collection disappear too.
		this.spriteList = spriteList;

		// update the UIAtlas.
		MarkAsChanged();
	}

	public static Rect GetSpriteUVBounds(tk2dSpriteDefinition tkData)
	{
		Vector2[] uvs = tkData.uvs;
		// Starts from an inverted range so the first vertex sets both ends. An empty uvs array
		// leaves min at MaxValue and max at MinValue.
		Vector4 min_max = new Vector4(float.MaxValue, float.MaxValue, float.MinValue, float.MinValue);
		
		for (int i = 0; i < uvs.Length; ++i)
		{
			Vector2 uv = uvs[i];
			
			if (uv.x < min_max.x)
				min_max.x = uv.x;
			
			if (uv.x > min_max.z)
				min_max.z = uv.x;
			
			if (uv.y < min_max.y)
				min_max.y = uv.y;
			
			if (uv.y > min_max.w)
				min_max.w = uv.y;
		}
		
		Rect r = new Rect();
		r.xMin = min_max.x;
		r.xMax = min_max.z;
		r.yMin = min_max.y;
		r.yMax = min_max.w;
	
		return r;
	}
	
	public static Rect GetSpritePositionBounds(tk2dSpriteDefinition tkData)
	{
		Vector3[] positions = tkData.positions;
		// Same min/max scan as the UV bounds, run over vertex x and y.
		Vector4 min_max = new Vector4(float.MaxValue, float.MaxValue, float.MinValue, float.MinValue);
		
		for (int i = 0; i < positions.Length; ++i)
		{
			Vector3 pos = positions[i];
			
			if (pos.x < min_max.x)
				min_max.x = pos.x;
			
			if (pos.x > min_max.z)
				min_max.z = pos.x;
			
			if (pos.y < min_max.y)
				min_max.y = pos.y;
			
			if (pos.y > min_max.w)
				min_max.w = pos.y;
		}
		
		Rect r = new Rect();
		r.xMin = min_max.x;
		r.xMax = min_max.z;
		r.yMin = min_max.y;
		r.yMax = min_max.w;
		
		return r; // world-space positions from tk2d, in world units instead of pixels.
	}
	
	public static Rect GetSpritePixelBounds(tk2dSpriteDefinition tkData)
	{
		// Example: positions from -0.5 to 0.5 with texelSize.x 0.01 give xMin -50, xMax 50 and
		// width 100.
		Rect world = GetSpritePositionBounds(tkData);
		
		// convert to UnityPixels for NGUI.
		world.xMin /= tkData.texelSize.x;
		world.xMax /= tkData.texelSize.x;
		world.yMin /= tkData.texelSize.y;
		world.yMax /= tkData.texelSize.y;
		
		return world; // world-space positions from tk2d, interpreted as pixels
	}

	void OnDestroy()
	{
		if (this.spriteMaterial != null)
		{
			// The material is created per atlas in Factory.Convert with DontSave set, so it is
			// destroyed here along with the atlas.
			Object.DestroyImmediate(this.spriteMaterial);
			this.spriteMaterial = null;
		}
	}

	void OnApplicationQuit()
	{

	}
}
