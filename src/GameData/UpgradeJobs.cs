/*
 * Tracks a timed upgrade running in a building: the template being upgraded, its level, when it
 * started and how many seconds it takes. UpgradeJob holds the shared timing, encoding and
 * decoding. Each subclass supplies the type string written into the encoding and the lookup that
 * turns a stored template id back into a template. TrainJob also shortens the remaining time using
 * unit-upgrade buffs on its training-center building, and can fold a buff into the stored upgrade
 * time. A start time of DateTime.MaxValue marks a job that has not started, for which the time
 * getters return 0.
 */
using System;
using System.Collections.Generic;
using GarleVel.Realm;
using GarleVel.Utils;
using UnityEngine;

namespace GameData
{
    [Serializable]
    public abstract class UpgradeJob<T> : IUpgradeJob where T : RealmItemTemplate
    {
        protected T                 mTemplate;
        protected int               mTemplateLevel;
        protected int               mUpgradeTime;
        protected DateTime          mUpgradeStartTime   = DateTime.MaxValue;
        protected string			mBuildingId;
        protected ResearchTemplate  mResearchTemplate;

        protected abstract string TypeValue { get; }
        protected abstract T LookupTemplateFromID(string templateId);

        /// <summary>
        /// Starts a new job now, reading the template's current research level, next-level upgrade
        /// time and next-level research from the current realm's technology manager.
        /// </summary>
        public UpgradeJob(T template, string buildingId)
        {
            var realm = Singleton<BaseBuildingManager>.Instance.CurrentRealm;
            mTemplate = template;
            mTemplateLevel = realm.TechnologyManager.GetResearchLevel(template);
            mUpgradeStartTime = DateTime.UtcNow;
			mUpgradeTime = realm.TechnologyManager.GetNextLevelUpgradeTime(template);
		    mResearchTemplate = realm.TechnologyManager.GetResearchForNextLevel(template);
			mBuildingId = buildingId;
        }

		/// <summary>
		/// Decode runs from this base constructor, before any subclass constructor body, so
		/// overrides of Decode, TypeValue and LookupTemplateFromID must not depend on subclass
		/// fields.
		/// </summary>
		public UpgradeJob(IDictionary<string,object> data, string buildingId)
		{
			Decode(data);
			mBuildingId = buildingId;
		}

        public T Template
        {
            get { return mTemplate; }
        }

        public virtual ResearchTemplate Research
        {
            get
            {
                // Jobs rebuilt from data do not set the research template, so it is fetched on
                // first access and cached.
                if (mResearchTemplate == null && mTemplate != null)
                {
                    mResearchTemplate =
                        Singleton<BaseBuildingManager>.Instance.CurrentRealm.TechnologyManager.
                            GetResearchForNextLevel(mTemplate);
                }
                return mResearchTemplate;
            }
        }

		public DateTime StartTime
		{
			get { return mUpgradeStartTime; }
			set { mUpgradeStartTime = value; }
		}

		public int UpgradeTime
		{
			get { return mUpgradeTime; }
			set { mUpgradeTime = value; }
		}

		public float CurrentTime
		{
			get { return ( StartTime != DateTime.MaxValue ) ? (float)(DateTime.UtcNow - StartTime).TotalSeconds : 0f; }
		}

        public float RemainingTime
        {
            get
            {
				// Remaining seconds are the time to the planned finish minus the subclass's
				// discount, and turn negative once the finish has passed.
				if (StartTime != DateTime.MaxValue)
				{
					DateTime finishTime = mUpgradeStartTime.AddSeconds(mUpgradeTime);
					return (float)(finishTime - DateTime.UtcNow).TotalSeconds - GetTimeDiscount();
				}
				else
					return 0;
            }
        }

		public virtual float GetTimeDiscount()
		{
			return 0f;
		}

		public int TemplateLevel
		{
			get { return mTemplateLevel; }
		}

		protected virtual void Decode(IDictionary<string, object> data)
		{
			string type = DataAccessHelper.GetString("type", data, string.Empty);
			long startTime = ServerTime.MaxServerMs;
			string templateId = string.Empty;
			int templateLevel = 0;
			int upgradeTime = 0;
			object outData;

			if (data.TryGetValue("data", out outData))
			{
				var jobData = outData as IDictionary<string, object>;
				if (jobData != null)
				{
					templateId = DataAccessHelper.GetString("tId", jobData, string.Empty);
					templateLevel = DataAccessHelper.GetInt("tLevel", jobData, 0);
					startTime = DataAccessHelper.GetLong("startTime", jobData, ServerTime.MaxServerMs);
					upgradeTime = DataAccessHelper.GetInt("buildTime", jobData, 0);
				}
			}

			// Fields are taken only when the stored type matches this subclass, a template id is
			// present and the level is 1 to 5; otherwise the template stays null, which the
			// factory treats as a bad job.
			if (type == TypeValue && !string.IsNullOrEmpty(templateId) && templateLevel > 0 && templateLevel < 6)
			{
				mTemplate = LookupTemplateFromID(templateId);
				mTemplateLevel = templateLevel;
				// A missing start time keeps the not-started marker instead of being converted
				// from the maximum server value.
				mUpgradeStartTime = (startTime != ServerTime.MaxServerMs) ? ServerTime.ServerTimeToLocalTime(startTime) : DateTime.MaxValue;
				mUpgradeTime = upgradeTime;
			}
		}

		public virtual Dictionary<string,object> Encode()
		{
			var dataDict = new Dictionary<string, object>
						       {
							       {"tId", mTemplate.id }, {"tLevel", mTemplateLevel},
							       {"startTime", ServerTime.LocalTimeToServerMs(mUpgradeStartTime)}, {"buildTime", mUpgradeTime}
						       };
			var encoding = new Dictionary<string, object>
				               {
					               {"type", TypeValue}, {"data", dataDict}
				               };
			return encoding;
		}

		public virtual void ApplyBuffPermanently(BuffBuildingManager.BuffData buff)
		{
			Debug.Log("not implemented");
		}
    }

    [Serializable]
    public class TrainJob : UpgradeJob<UnitTemplate>
    {
        public TrainJob(UnitTemplate template, string buildingId)
            : base(template, buildingId)
        {
        }

		public TrainJob(IDictionary<string, object> data, string buildingId)
			: base(data, buildingId)
		{
		}

	    protected override string TypeValue
	    {
            get { return "train.unit"; }
	    }

	    protected override UnitTemplate LookupTemplateFromID(string templateId)
	    {
		    return ResourceManager.Instance.TemplateDatabase.LookupUnit(templateId);
	    }

		public override float GetTimeDiscount()
		{
			float discount = base.GetTimeDiscount();
			BuildingInstance b = Singleton<GameManager>.Instance.CurrentRealm.BuildingManager.FindBuilding(mBuildingId);

			if (b != null && mUpgradeStartTime != DateTime.MaxValue)
			{
				var buffs = Singleton<GameManager>.Instance.CurrentRealm.BuffBuildingManager.GetBuffsForBuilding(b);
				for (int i = 0; i < buffs.Count; i++)
				{
					// Only unit-upgrade buffs whose end time is still in the future count, and
					// each matching buff adds its own discount.
					if (b.template.HasAnyTag("training_center")
					    && buffs[i].BuffType == BuffBuildingType.UNIT_UPGRADE
					    && buffs[i].BuildingEndTime > ServerTime.ServerNow)
					{
						discount += GetTimeDiscount(buffs[i]);
					}
				}
			}
			return discount;
		}

		/// <summary>
		/// The discount in seconds is the buff amount times the span from the later of job start
		/// and buff start to the job's finish. Example: a 3600 second job with a buff amount of
		/// 0.25 that began before the job gives 0.25 × 3600 = 900 seconds.
		/// </summary>
		public float GetTimeDiscount(BuffBuildingManager.BuffData buff)
		{
			DateTime endTime = mUpgradeStartTime.AddSeconds(mUpgradeTime);
			DateTime buffStart = (mUpgradeStartTime > buff.BuildingStartTime) ? mUpgradeStartTime : buff.BuildingStartTime;
			DateTime buffEnd = endTime;
			TimeSpan timeTologetDiscount = buffEnd - buffStart;
			float timeToDiscount = buff.BuffAmount * (float)timeTologetDiscount.TotalSeconds;

			return timeToDiscount;
		}

		public override void ApplyBuffPermanently(BuffBuildingManager.BuffData buff)
		{
			if (buff.BuffType != BuffBuildingType.UNIT_UPGRADE)
			{
				Debug.LogError("Not a Unit Upgrade buff");
				return;
			}

			// Subtracts the buff's discount from the stored time and keeps at least 1 second; a
			// 3600 second job with a 900 second discount becomes 2700.
			UpgradeTime -= (int)GetTimeDiscount(buff);
			if(UpgradeTime < 1)
				UpgradeTime = 1;
		}
    }

    [Serializable]
    public class SpellUpgradeJob : UpgradeJob<SpellTemplate>
    {
        public SpellUpgradeJob(SpellTemplate template, string buildingId) : base(template, buildingId)
        {
        }

		public SpellUpgradeJob(IDictionary<string, object> data, string buildingId)
			: base(data, buildingId)
		{
		}

	    protected override string TypeValue
	    {
            get { return "upgrade.spell"; }
	    }

	    protected override SpellTemplate LookupTemplateFromID(string templateId)
	    {
		    return ResourceManager.Instance.TemplateDatabase.LookupSpell(templateId);
	    }
    }
}
