/*
 * Reads one reward tier: a position string under "p" and a list of GameReward entries under "r".
 * Each list element is built through GameReward's data constructor, in list order.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GarleVel.Utils;

namespace GameData
{
	public class RewardTier
	{
        private const string POSITION = "p";
        private const string REWARDS = "r";

        public string position;
        public IList<GameReward> rewards = new List<GameReward>();

        public RewardTier() {}

        public RewardTier(IDictionary<string, object> data)
        {
            this.position = DataAccessHelper.GetString(POSITION, data, string.Empty);

            // The rewards field starts empty, so parsed entries append to it.
            IList<object> realmRewards = DataAccessHelper.GetList(REWARDS, data);
            for (int i = 0; i < realmRewards.Count; i++)
            {
                GameReward reward = new GameReward(realmRewards[i] as IDictionary<string, object>);
                rewards.Add(reward);
            }
        }
	}
}
