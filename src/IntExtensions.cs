using GarleVel.Utils;

/// <summary>
/// int extension forms of the GarleVel.Utils number and time formatting helpers.
/// </summary>
public static class IntExtensions
{
	/// <summary>
	/// The number with its thousands grouped by groupSeparator.
	/// </summary>
	public static string FormatInteger(this int value, string groupSeparator)
	{
		return Text.FormatInteger(value, groupSeparator);
	}

	/// <summary>
	/// A duration in seconds as localized text, its parts joined by separator.
	/// </summary>
	public static string TimeDurationToString(this int seconds, string separator)
	{
		return TimeUtils.TimeDurationToString(seconds, separator);
	}
}
