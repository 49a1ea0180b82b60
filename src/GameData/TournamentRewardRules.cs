/*
 * Builds the reward tiers from the list under key t, one RewardTier per entry, in order. The
 * parameterless constructor leaves the tier list empty.
 */
using System.Collections;
using System.Collections.Generic;
using GarleVel.Utils;

namespace GameData
{
	public class TournamentRewardRules
	{	
		private const string TIERS = "t";
		
		public IList<RewardTier> tiers = new List<RewardTier>();
		
		public TournamentRewardRules() {}
		
		public TournamentRewardRules(IDictionary<string, object> data)
		{
			var tiersList = DataAccessHelper.GetList(TIERS, data);

			for( int i = 0; i < tiersList.Count; i++ )
			{
				var tier = new RewardTier(tiersList[i] as IDictionary<string, object>);
				tiers.Add(tier);
			}
		}
	}
}
