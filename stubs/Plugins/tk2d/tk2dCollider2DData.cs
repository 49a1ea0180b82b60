// 2D Toolkit stand-in: tk2dCollider2DData, the outline points of a sprite's 2D collider.
using UnityEngine;

[System.Serializable]
public class tk2dCollider2DData
{
	public Vector2[] points = new Vector2[0];
}
