using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Equality of Vector2 dictionary keys by exact components, without boxing.
/// </summary>
public class Vector2Comparer : IEqualityComparer<Vector2>
{
	public static readonly Vector2Comparer Comparer = new Vector2Comparer();

	public bool Equals(Vector2 a, Vector2 b)
	{
		return a.x == b.x && a.y == b.y;
	}

	public int GetHashCode(Vector2 v)
	{
		return v.x.GetHashCode() ^ (v.y.GetHashCode() << 2);
	}
}
