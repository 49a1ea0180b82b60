/*
 * Turns a server dictionary into one realm reward record holding its identity, source, timestamps,
 * status, a list of GameReward entries and an attribute map. A missing "rewards" or "attrs" key
 * leaves the empty default in place, so the list and the map are non-null after either
 * constructor. The currency getters return the quantity of the first matching entry. The building
 * getters collect or pick building entries in list order.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using GarleVel.Utils;

namespace GameData
{
    public class PlayerRealmReward
    {
        private const string ID = "id";
        private const string REALM_ID = "prid";
        private const string SOURCE = "source";
        private const string TIME = "time";
        private const string STATUS = "sts";
        private const string CTIME = "ctime";
        private const string REWARDS = "rewards";
        private const string ATTRS = "attrs";

        public string id;
        public string realmId;
        public RewardSource source;
        public DateTime time;
        public RewardStatus sts;
		/// <summary>
		/// MinValue marks a reward with no claim time; the constructor replaces it only when
		/// "ctime" is positive.
		/// </summary>
		public DateTime claimedTime = DateTime.MinValue;

        public List<GameReward> rewards = new List<GameReward>();
        public AttributeMap attrs = new AttributeMap();

        public PlayerRealmReward() { }

        public PlayerRealmReward(IDictionary<string, object> data)
        {
            this.id = DataAccessHelper.GetString(ID, data, string.Empty);
            this.realmId = DataAccessHelper.GetString(REALM_ID, data, string.Empty);
            this.source = DataAccessHelper.GetEnum<RewardSource>(SOURCE, data, RewardSource.UNDEFINED);
            this.time = ServerTime.ParseServerTime(DataAccessHelper.GetLong(TIME, data));
            this.sts = DataAccessHelper.GetEnum<RewardStatus>(STATUS, data, RewardStatus.UNDEFINED);
			
			// A ctime of 0, which is also the default when the key is absent, or a negative value
			// leaves claimedTime at MinValue instead of being parsed as a server time.
			long ctime = DataAccessHelper.GetLong(CTIME, data, 0L);
			if(ctime > 0)
				this.claimedTime = ServerTime.ParseServerTime( ctime ); 
			else
				this.claimedTime = System.DateTime.MinValue;

            if (data.ContainsKey(REWARDS))
            {
                // The list is replaced only when the key exists. Each element is cast to a
                // dictionary and built through GameReward's data constructor, keeping the server
                // order.
                this.rewards = new List<GameReward>();
                IList<object> rewards = DataAccessHelper.GetList(REWARDS, data);
                for (int i = 0; i < rewards.Count; i++)
                {
                    GameReward reward = new GameReward(rewards[i] as IDictionary<string, object>);
                    this.rewards.Add(reward);
                }
            }

            if (data.ContainsKey(ATTRS))
            {
                this.attrs = new AttributeMap(data[ATTRS] as IDictionary<string, object>);
            }
        }

        /// <summary>
        /// Goes by the status field alone; claimedTime is not consulted.
        /// </summary>
        public bool HasBeenClaimed()
        {
            return this.sts == RewardStatus.CLAIMED;
        }

        /// <summary>
        /// Only the first GOLD entry is read. For example, GOLD entries of 50 and 20 give 50.
        /// Returns 0 when there is no GOLD entry.
        /// </summary>
        public int GetRewardGold()
        {
            for (int i = 0; i < this.rewards.Count; i++)
            {
                GameReward reward = this.rewards[i];
                if (reward.type == RewardType.GOLD)
                {
                    return reward.qty;
                }
            }
            return 0;
        }

        /// <summary>
        /// Same first-match scan as GetRewardGold, for IRONITE.
        /// </summary>
        public int GetRewardIronite()
        {
            for (int i = 0; i < this.rewards.Count; i++)
            {
                GameReward reward = this.rewards[i];
                if (reward.type == RewardType.IRONITE)
                {
                    return reward.qty;
                }
            }
            return 0;
        }

        /// <summary>
        /// Same first-match scan, for CRYSTALS.
        /// </summary>
        public int GetRewardCrystals()
        {
            for (int i = 0; i < this.rewards.Count; i++)
            {
                GameReward reward = this.rewards[i];
                if (reward.type == RewardType.CRYSTALS)
                {
                    return reward.qty;
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns a new list on each call, holding every BUILDING entry in the order the entries
        /// appear.
        /// </summary>
        public IList<GameReward> GetBuildingRewards()
        {
            ELNERO_List<GameReward> buildingRewards = new ELNERO_List<GameReward>();
            for (int i = 0; i < this.rewards.Count; i++)
            {
                GameReward reward = this.rewards[i];
                if (reward.type == RewardType.BUILDING)
                {
                    buildingRewards.Add(reward);
                }
            }
            return buildingRewards;
        }

        /// <summary>
        /// Returns the first building reward, or null when there is none.
        /// </summary>
        public GameReward GetBuildingReward()
        {
            IList<GameReward> rewards = GetBuildingRewards();
            if (rewards.Count > 0)
            {
                return rewards[0];
            }
            return null;
        }
    }
}
