using UnityEngine;

/// <summary>
/// Library to hold all the information to create a replay/summary of an attack. Includes
/// know key events (as specppified by the client, and a unit/state change log
/// </summary>
namespace GarleVel.Battle.Replay
{
	/// <summary>
	/// A list of timed battle events rebuilt from a ';'-separated log and written back in the same
	/// form.
	/// </summary>
	public class EventLog : ELNERO_List<TimedEvent>
	{
		public EventLog () : base(200) { }

		public void Parse (string log, ReverseEntityMapping map)
		{
			// Parse replaces any earlier contents rather than appending.
			Clear ();
			string[] events = log.Split (';');

			for (int i = 0, n = events.Length; i < n; ++i) {

				string eventSeq = events [i];
				// Empty pieces, such as the one after a trailing ';', are skipped.
				if (string.IsNullOrEmpty (eventSeq) || eventSeq.Length < 1)
					continue;

				try {
					// The first character picks the event type; unknown codes are dropped without
					// a log entry.
					switch (eventSeq [0]) {
					case 'S': // Start 
						Add (new BattleStarEvent (eventSeq)); 						
						break;
					case 'L': // Loot 
						Add (new LootEvent (eventSeq)); 
						break;
					case 'M': // Magic 
						Add (new SpellEvent (eventSeq, map)); 
						break;
					case 'P': // Activated building ability
						Add (new BuildingMagicActiveAction (eventSeq)); 
						break;
					case 'T': // Temporary stat effect
						Add (new TempEffectEvent (eventSeq, map)); 
						break;
					// Lower-case 't' is parsed the same way as 'T'.
					case 't': // Temporary stat effect
						Add (new TempEffectEvent (eventSeq, map)); 
						break;
					case 'D': // Realm may have taken damage
						Add (new RealmDamagedEvent (eventSeq)); 
						break;
					case 'F': // Facing change
						Add (new FacingActionState (eventSeq));
						break;
					case 'A': // An attack from a building
						Add (new BuildingAttackAction (eventSeq));
						break;
					default:
						break;
					}
				} catch (System.Exception e) {
					// A piece that fails to parse is logged and skipped, so one bad entry never
					// aborts the rest of the log.
					Debug.LogException (e);
				}
			}
			// Orders by start time; equal times never compare as 0, so their relative order is not
			// kept.
			Sort (delegate(TimedEvent a, TimedEvent b) {
				return a.startTime > b.startTime ? 1 : -1;
			});
		}

		public string ToString (EntityMapping map)
		{
			string[] events = new string[Count];
			for (int i = 0, n = Count; i < n; ++i)
				events [i] = this [i].ToString (map);
			// Uses the same ';' separator Parse splits on.
			return string.Join (";", events);
		}

	}
}
