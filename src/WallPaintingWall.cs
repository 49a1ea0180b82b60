/*
 * Empty ELNERO_MonoBehaviour subclass that adds no members of its own.
 */
using UnityEngine;

public class WallPaintingWall : ELNERO_MonoBehaviour {
}
