// 2D Toolkit stand-in: tk2dSpriteAttachPoint, the transforms placed at a sprite's attach points.
using System.Collections.Generic;
using UnityEngine;

public class tk2dSpriteAttachPoint : MonoBehaviour
{
	public List<Transform> attachPoints = new List<Transform>();
}
