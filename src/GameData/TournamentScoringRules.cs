/*
 * Reads a tournament's scoring rules: the score type from scoreType and the action triggers from
 * triggers, both converted to enums by DataAccessHelper. The parameterless constructor leaves
 * triggers null.
 */
using System.Collections;
using System.Collections.Generic;
using GarleVel.Utils;

namespace GameData
{
	public class TournamentScoringRules
	{	
		private const string SCORE_TYPE = "scoreType";
		private const string TRIGGERS = "triggers";
		
		public TournamentScoreType scoreType;
		public IList<TournamentActionTrigger> triggers;
		
		public TournamentScoringRules() {}
		
		public TournamentScoringRules(IDictionary<string, object> data)
		{	
			scoreType = DataAccessHelper.GetEnum<TournamentScoreType>(SCORE_TYPE, data);
			triggers = DataAccessHelper.GetEnumList<TournamentActionTrigger>(TRIGGERS, data);
		}
	}
}
