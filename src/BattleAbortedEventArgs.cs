using System.Xml.Serialization;

/// <summary>
/// Adds no fields of its own, so listeners can tell an aborted battle from other endings only by
/// this type.
/// </summary>
public class BattleAbortedEventArgs : BattleEndedEventArgs {

	/// <summary>
	/// Initializes a new instance of the <see cref="BattleAbortedEventArgs"/> class.
	/// </summary>
	public BattleAbortedEventArgs() {
	}

}
