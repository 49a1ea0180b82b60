/// <summary>
/// A hex cell's six edges, clockwise from North, plus None.
/// </summary>
public enum HexEdge
{
	None,
	North,
	NorthEast,
	SouthEast,
	South,
	SouthWest,
	NorthWest,
}
