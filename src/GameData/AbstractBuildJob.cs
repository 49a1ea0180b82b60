/*
 * Represents a queued production job for some number of items of one template, timed against the
 * server clock and tied to a building by id. A job is built in one of two ways. The first takes a
 * template, count and cost, reads the research level from the active realm, then asks the subclass
 * for the per-item build time. The second reads a dictionary through Decode. Remaining time is
 * per-item time times units, minus elapsed seconds, minus a discount summed from the owning
 * building's unit-build buffs.
 */
using UnityEngine;
using MiniJSON;
using System;
using System.Collections.Generic;
using GarleVel.Realm;
using GarleVel.Utils;

namespace GameData
{
    [Serializable]
    public abstract class AbstractBuildJob<T> : IBuildJob where T : RealmItemTemplate
    {
        public T Template
        {
            get { return mTemplate; }
        }

        public int TemplateLevel
        {
            get { return mTemplateLevel; }
        }

        public int Count
        {
            get { return mCount; }
            set { mCount = value; }
        }

        public List<ResourceCost> BuildCost
        {
            get { return mBuildCost; }
        }

        public DateTime StartTime
        {
            get { return mStartTime; }
            set { mStartTime = value; }
        }

        public float CurrentTime
        {
            get
            {
                // A start time of DateTime.MaxValue marks a job that has not started; such a job,
                // or one with a zero count, reports no elapsed time.
                if(StartTime != DateTime.MaxValue && Count > 0)
                {
                     return (float)(ServerTime.ServerNow - StartTime).TotalSeconds;
                }

                return 0f;
            }
        }

        public int ItemBuildTime
        {
            get { return mBuildTime; }
        }

        public int TotalBuildTime
        {
            get
            {
                // The discount is subtracted once from the per-item time before multiplying, and
                // the cast truncates: ItemBuildTime 60, discount 5.5 and Count 2 give (int)(54.5 *
                // 2) = 109.
                return (int)((this.ItemBuildTime - GetTimeDiscount()) * Count);
            }
        }

		public float JobRemainingBuildTime
		{
			get
			{
                return GetRemainingTime(Count);
			}
		}

		public float ItemRemainingBuildTime
		{
			get
			{
                return GetRemainingTime(1);
			}
		}
        
        public bool Valid
        {
            // False for a job whose Decode rejected its input, since the template then stays null
            // and the count zero.
            get { return (mTemplate != null && mTemplateLevel > 0 && mCount > 0 && mBuildCost != null); }
        }

        public AbstractBuildJob(T template, int number, List<ResourceCost> buildCost, string buildingId)
        {
            Realm realm = PlayerDataManager.Instance.GetActiveRealm();
            mTemplate = template;
            mCount = number;
            // The research level must be set before LookupBuildTime runs, because the subclass
            // reads both the template and this level to find the build time.
            mTemplateLevel = realm.TechnologyManager.GetResearchLevel<T>(mTemplate);
            mBuildTime = this.LookupBuildTime();
            mBuildCost = buildCost;
            mBuildingID = buildingId;
        }

        public AbstractBuildJob(IDictionary<string, object> data, string buildingId)
        {
            // Decode runs during the base constructor, so a subclass's TypeValue and
            // LookupTemplateFromID must not rely on fields its own constructor sets.
            this.Decode(data);
            mBuildingID = buildingId;
        }

        public float GetRemainingTime(int numUnits)
        {
            // Example: ItemBuildTime 60 and numUnits 3 give 180; 50 seconds elapsed leave 130; a
            // discount of 10 per unit removes 30, giving 100. The result is clamped at zero.
            int totalBuildTime = ItemBuildTime * numUnits;
            float currentTime = CurrentTime;
            float remainingWithoutDiscount = totalBuildTime - currentTime;
            return Mathf.Max(remainingWithoutDiscount - (GetTimeDiscount()* numUnits), 0f);
        }


        public float GetTimeDiscount()
        {
            float timeDiscount = 0;

            Realm realm = PlayerDataManager.Instance.GetActiveRealm();
            BuildingInstance building = realm.BuildingManager.FindBuilding(mBuildingID);

            // The building is looked up by id in the active realm on every call; a missing
            // building or an unstarted job yields no discount.
            if (building != null && mStartTime != DateTime.MaxValue)
            {
                ELNERO_List<BuffBuildingManager.BuffData> buffs = realm.BuffBuildingManager.GetBuffsForBuilding(building);

                for (int i = 0; i < buffs.Count; i++)
                {
                    // Only unit-build buffs on buildings tagged barracks or bastion count; each
                    // qualifying buff adds its own overlap-based discount.
                    if(building.template.HasAnyTag(new string[] { "barracks", "bastion" }) && buffs[i].BuffType == BuffBuildingType.UNIT_BUILD)
                    {
                        timeDiscount += GetTimeDiscount(buffs[i]);
                    }
                }
            }

            return timeDiscount;
        }

        public float GetTimeDiscount(BuffBuildingManager.BuffData buff)
        {
            if (buff.BuffType != BuffBuildingType.UNIT_BUILD)
            {
                return 0f;
            }

            // If we havent started building yet, take the buff amount times the current build time.
            if (mStartTime == DateTime.MaxValue)
            {
                return buff.BuffAmount * mBuildTime;
            }

            // Calculate the end time of the build.
            DateTime buildJobEndTime = mStartTime.AddSeconds(mBuildTime);
            // Check if the barracks started producing before the Buff.
			DateTime startTime = mStartTime > buff.BuildingStartTime ? mStartTime : buff.BuildingStartTime;
			// The window covers one item's build time from the job start, moved later to the
			// buff's start if needed. Example: job starts at 0 with mBuildTime 100, and an expired
			// buff ran from 40 to 70, so the overlap is 30 seconds.
			DateTime endTime;
            // Check if the buff is expired, if so, the overlap ends at whichever comes first.
			if (buff.IsExpired())
			{
                endTime = buildJobEndTime < buff.BuildingEndTime ? buildJobEndTime : buff.BuildingEndTime;
			}
            // the buff is active now -- so it overlaps until the build ends
            else
            {
                endTime = buildJobEndTime;
            }

            TimeSpan overlap = endTime - startTime;
            // Doesn't overlap -- don't need to apply a discount here
			if(overlap < TimeSpan.Zero)
			{
				overlap = TimeSpan.Zero;
			}

            // With that 30-second overlap and a BuffAmount of 0.1 the discount is 3 seconds; a
            // buff that ended before the job started gives zero.
            float bonusAmount = buff.BuffAmount * (float)overlap.TotalSeconds;
            return bonusAmount;
        }

        public virtual void Decode(IDictionary<string, object> data)
        {
            // Expected shape: a "type" string plus a "data" dictionary holding tId, tLevel, count,
            // startTime, buildTime and cost.
            string type = DataAccessHelper.GetString ("type", data, string.Empty);

            long time = ServerTime.MaxServerMs;
            string templateId = string.Empty;
            int templateLevel = 0;
            int count = 0;
            int buildTime = 0;
            List<ResourceCost> costs = null;

            object resultData = null;
            if (data.TryGetValue ("data", out resultData))
            {
                IDictionary<string, object> origData = resultData as IDictionary<string, object>;
                if (origData != null)
                {
                    templateId = DataAccessHelper.GetString("tId", origData, string.Empty);
                    templateLevel = DataAccessHelper.GetInt("tLevel", origData, 0);
                    count = DataAccessHelper.GetInt("count", origData, 0);
                    time = DataAccessHelper.GetLong("startTime", origData, ServerTime.MaxServerMs);
                    buildTime = DataAccessHelper.GetInt("buildTime", origData, 0);

                    IList<object> origCosts = DataAccessHelper.GetList("cost", origData);
                    if (origCosts != null)
                    {
                        costs = ResourceCost.CreateFromArray(origCosts);
                    }
                }
            }

            // All fields are assigned together or none are. A mismatched type, empty template id,
            // non-positive level or count, or no cost list leaves the job unchanged. Build time is
            // not checked.
            if (type == TypeValue && !string.IsNullOrEmpty(templateId) && templateLevel > 0 && count > 0 && costs != null)
            {
                this.mTemplate = LookupTemplateFromID(templateId);
                this.mTemplateLevel = templateLevel;
                this.mCount = count;
                this.mBuildCost = costs;
                this.mBuildTime = buildTime;
                // The server's maximum timestamp maps to DateTime.MaxValue, the not-started
                // marker.
                this.StartTime = time != ServerTime.MaxServerMs ? ServerTime.ParseServerTime(time) : DateTime.MaxValue;
            }
        }

        public virtual Dictionary<string, object> Encode()
        {
            Dictionary<string, object> jobData = new Dictionary<string, object>();
            jobData.Add("tId", mTemplate.id);
            jobData.Add("tLevel", mTemplateLevel);
            jobData.Add("count", mCount);
            jobData.Add("buildTime", mBuildTime);
            jobData.Add("cost", ResourceCost.ConvertToObjectList(mBuildCost));

            // Mirrors Decode: an unstarted job writes the server's maximum timestamp. Encode reads
            // mTemplate.id, so it needs a template.
            long timeMs = this.mStartTime != DateTime.MaxValue ? ServerTime.ToServerMs(this.mStartTime) : ServerTime.MaxServerMs;
            jobData.Add("startTime", timeMs);

            Dictionary<string, object> resultData = new Dictionary<string, object>();
            resultData.Add("type", TypeValue);
            resultData.Add("data", jobData);
            return resultData;
        }

        /// <summary>
        /// Encode writes this value, and Decode rejects data whose "type" differs from it.
        /// </summary>
        protected abstract string TypeValue { get; }

        protected abstract T LookupTemplateFromID(string templateId);

        /// <summary>
        /// Called from the template-based constructor once mTemplate and mTemplateLevel are set.
        /// </summary>
        protected  abstract int LookupBuildTime();
		// ---------------------------------------------------------
		// Data
		// ---------------------------------------------------------
		protected T mTemplate;
		protected int mTemplateLevel;
		protected int mCount;
		protected List<ResourceCost> mBuildCost;
		protected int mBuildTime;
        protected string mBuildingID;
        /// <summary>
        /// DateTime.MaxValue means not started; CurrentTime, GetTimeDiscount and Encode all test
        /// for it.
        /// </summary>
        protected DateTime mStartTime = DateTime.MaxValue;
	}
}
