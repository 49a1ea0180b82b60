/*
 * Requirement on a faction's reputation level, read from an attribute map. Construction fails fast
 * with an ArgumentException when the faction is missing (NONE) or the level is negative, so any
 * existing instance holds a faction other than NONE and a level of zero or more.
 */
using System;
using GarleVel.Utils;

namespace GameData
{
	public class ReputationQuestRequirement : IQuestRequirement
	{
		private const string P_FACTION = "faction";
		private const string P_LEVEL = "level";
		
		public ReputationQuestRequirement (AttributeMap attrs)
		{
			this.Faction = attrs.getEnum<Faction>(P_FACTION, GameData.Faction.NONE);
			ReputationValue = attrs.GetInt(P_LEVEL);
			
			if (this.Faction == GameData.Faction.NONE || ReputationValue < 0) 
			{
				throw new ArgumentException ("Invalid data for quest requirement: " + this.Faction + " | " + ReputationValue);
			}
		}
		
		private Faction _faction;
		private int _reputationValue;
		
		public Faction Faction 
		{ 
			get { return _faction; } 
			private set{ _faction = value; }
		}
		
		public int ReputationValue 
		{ 
			get { return _reputationValue; }
			private set{ _reputationValue = value; } 
		}

		#region IQuestRequirement implementation
		public QuestRequirementType Type ()
		{
			return QuestRequirementType.Reputation;
		}
		#endregion
		
	}
}
