/// <summary>
/// A hex of the flat-topped battlegrounds grid in axial coordinates: Q is the column, R runs
/// along the column so that (0, +1) is the hex to the north. Odd columns sit half a hex higher.
/// </summary>
public struct AxialHexCoord
{
	/// <summary>
	/// Lies on no map, so lookups with it find nothing.
	/// </summary>
	public static readonly AxialHexCoord Invalid = new AxialHexCoord(int.MinValue, int.MinValue);

	/// <summary>
	/// Offsets of the six neighbours, clockwise from north, in the order of HexEdge (North first).
	/// </summary>
	private static readonly AxialHexCoord[] neighbourOffsets = new AxialHexCoord[]
	{
		new AxialHexCoord(0, 1),
		new AxialHexCoord(1, 0),
		new AxialHexCoord(1, -1),
		new AxialHexCoord(0, -1),
		new AxialHexCoord(-1, 0),
		new AxialHexCoord(-1, 1)
	};

	public int Q;
	public int R;

	public AxialHexCoord(int q, int r)
	{
		Q = q;
		R = r;
	}

	/// <summary>
	/// Fills the first six entries of result with the neighbours, clockwise from north.
	/// </summary>
	public void GetNeighbours(AxialHexCoord[] result)
	{
		for (int i = 0; i < neighbourOffsets.Length; i++) {
			result[i] = this + neighbourOffsets[i];
		}
	}

	public static AxialHexCoord operator +(AxialHexCoord a, AxialHexCoord b)
	{
		return new AxialHexCoord(a.Q + b.Q, a.R + b.R);
	}
}
