// Vectrosity stand-in: Joins, how line segments meet.
namespace Vectrosity
{
	public enum Joins
	{
		Fill,
		Weld,
	}
}
