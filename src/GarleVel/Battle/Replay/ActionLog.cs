/*
 * Rebuilds a list of replay actions from a semicolon-separated log, choosing the action type by
 * each entry's first letter and ordering the result by start time. ToString writes the list back
 * in the same separated form, using the forward mapping where Parse used the reverse one.
 */
using UnityEngine;

namespace GarleVel.Battle.Replay
{
	public class ActionLog : ELNERO_List<ActionState>
	{
		public ActionLog () { }

		public void Parse (string log, ReverseEntityMapping map)
		{
			Clear ();
			string[] actions = log.Split (';');

			for (int i = 0, n = actions.Length; i < n; ++i) {

				string action = actions [i];
				if (string.IsNullOrEmpty (action) || action.Length < 1)
					continue;

				// A malformed entry is logged and dropped, so the rest of the log still loads.
				try {
					switch (action [0]) {
					case 'A': // Attack
						Add (new AttackActionState (action, map)); 
						break;
					case 'I': // Idle
						Add (new ActionState (action)); 
						break;
					case 'M': // Move
						Add (new MoveActionState (action));
						break;
					case 'J': // Jump
						Add (new JumpActionState (action));
						break;
					case 'S': // Special ability action
						Add (new SpecialAbilityActionState (action, map));
						break;
					// Entries with any other leading letter are skipped without a log message.
					default:
						break;
					}
				} catch (System.Exception e) {
					Debug.LogException (e);
				}
			}
			// Orders actions by ascending startTime, so a replay can step through them from first
			// to last.
			Sort (delegate(ActionState a, ActionState b) {
				return a.startTime > b.startTime ? 1 : -1;
			});
		}

		public string ToString (EntityMapping map)
		{
			string[] actions = new string[Count];
			for (int i = 0, n = Count; i < n; ++i)
				actions [i] = this [i].ToString (map);
			return string.Join (";", actions);
		}

	}
}
