#pragma warning disable 0618

using UnityEngine;

/// <summary>
/// A UITexture whose quad vertices each keep only one axis of the drawing dimensions, so the shader
/// can work out the final positions.
/// </summary>
[ExecuteInEditMode]
public class OrthographicTexture : UITexture
{
	#region OnFill Optimization Code
	// Ok, the below overrides the NGUI version of this function.
	// Everything within is identical with the exception of this:
	//		verts.Add(new Vector3(v3, 0f));			-- NGUI version
	//
	// What we've done here is made it so that the orthographic
	// calculation gets moved out into the shader (a cheaper winner
	// for sure) and allows us to cache the offset in vert coordinates:
	//		verts.Add(new Vector3(v3.x, 0f));
	//
	// Use of the shader is important - we couldn't update the uv coordinate
	// to offset y-axis for upside-down without the shader
	//
	public override void OnFill (BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols)
	{
		Color colF = color;
		colF.a = finalAlpha;
		// Colour is premultiplied by alpha only when the texture expects it.
		Color32 col = (premultipliedAlpha ? NGUITools.ApplyPMA(colF) : colF);

		Vector4 v = drawingDimensions;

		// Each vertex sets one of x or y and leaves the other 0. The order is left, top, right,
		// bottom.
		verts.Add(new Vector3(v.x, 0f));
		verts.Add(new Vector3(0f, v.w));
		verts.Add(new Vector3(v.z, 0f));
		verts.Add(new Vector3(0f, v.y));

		Rect uv = uvRect;

		// UV corners are added in the same order as the vertices, so each vertex gets its matching
		// corner.
		uvs.Add(new Vector2(uv.xMin, uv.yMin));
		uvs.Add(new Vector2(uv.xMin, uv.yMax));
		uvs.Add(new Vector2(uv.xMax, uv.yMax));
		uvs.Add(new Vector2(uv.xMax, uv.yMin));

		cols.Add(col);
		cols.Add(col);
		cols.Add(col);
		cols.Add(col);
	}
	#endregion
}
