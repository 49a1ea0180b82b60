using System.Collections.Generic;

/// <summary>
/// Equality of int dictionary keys, without boxing.
/// </summary>
public class IntComparer : IEqualityComparer<int>
{
	public static readonly IntComparer Comparer = new IntComparer();

	public bool Equals(int a, int b)
	{
		return a == b;
	}

	public int GetHashCode(int value)
	{
		return value;
	}
}
