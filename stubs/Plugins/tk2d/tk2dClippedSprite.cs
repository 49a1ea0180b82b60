// 2D Toolkit stand-in: tk2dClippedSprite, a sprite shown only inside a clip rectangle (0..1 of its area); keeps the rectangle and draws nothing.
using UnityEngine;

public class tk2dClippedSprite : tk2dBaseSprite
{
	[SerializeField]
	private Rect _clipRect = new Rect(0f, 0f, 1f, 1f);

	public Rect ClipRect
	{
		get { return _clipRect; }
		set { _clipRect = value; }
	}

	protected override int GetCurrentVertexCount()
	{
		return 4;
	}
}
