// Vectrosity stand-in: LineType, whether a line's points join up (Continuous) or pair off into segments (Discrete).
namespace Vectrosity
{
	public enum LineType
	{
		Continuous,
		Discrete,
	}
}
