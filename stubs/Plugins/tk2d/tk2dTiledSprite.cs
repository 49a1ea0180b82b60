// 2D Toolkit stand-in: tk2dTiledSprite, a sprite tiled over a size in pixels; keeps its dimensions and draws nothing.
using UnityEngine;

public class tk2dTiledSprite : tk2dBaseSprite
{
	[SerializeField]
	private Vector2 _dimensions = new Vector2(50f, 50f);

	public Vector2 dimensions
	{
		get { return _dimensions; }
		set { _dimensions = value; }
	}
}
