/*
 * Wraps one RealmInstance data object and owns one manager per area: units, campaign, buildings,
 * technology, spells, buff buildings and inventory. initialize rebuilds all of them from the data,
 * and the meta properties read through to it, so initialize must run before they are used. The
 * class also clamps reputation, computes reputation changes after quest battles, applies XP and
 * level changes, and fires dirty notifications through two reusable event objects. MarkDirty may
 * schedule a stronghold upgrade reminder, purchased package ids are stored as a '|'-joined string
 * in the realm's prefs, and guild hall units are removed from every record holding them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using GameData;
using GarleVel.Utils;
using UnityEngine;

namespace GarleVel.Realm
{
	public class Realm
	{
		/// <summary>
		/// Bounds applied by UpdateReputation to every stored reputation.
		/// </summary>
		const int MAX_REPUTATION = 100;
		const int MIN_REPUTATION = -100;
		
		/// <summary>
		/// Built once in the constructor and reused on every MarkDirty; this one is the
		/// low-priority event.
		/// </summary>
		private readonly RealmChangedEventArgs realmChangedEvent;
		private readonly RealmChangedEventArgs immediateRealmChangedEvent;

		bool isFUXFakeRealm = false;

		GameData.RealmInstance instance;

		/// <summary>
		/// Once a reminder is scheduled, MarkDirty skips every reminder check for the rest of this
		/// object's life.
		/// </summary>
		bool HasShownStrongholdUpgradeDialog = false;

		#region buildings

		UnitManager unitMgr;
		CampaignManager campaignMgr;

		BuildingManager buildingMgr;
		TechnologyManager techMgr;
		SpellManager spellMgr;
		BuffBuildingManager buffMgr;

		InventoryManager inventoryMgr;
		
		#endregion 

		#region public 

		public Realm()
		{
			// The seed is the low 16 bits of the server-adjusted time in milliseconds, so it lies
			// between 0 and 65535.
			UnityEngine.Random.seed = (int)(ServerTime.LocalTimeToServerMs(System.DateTime.UtcNow) & 0xffff);

			// set random cryptokey for CodeStage.AntiCheat at realm instance creation time 
			ObscuredInt.SetNewCryptoKey(UnityEngine.Random.Range(0, System.Int32.MaxValue)); 

			realmChangedEvent = new RealmChangedEventArgs(this);
			immediateRealmChangedEvent = new RealmChangedEventArgs(this, RealmChangedEventArgs.Priority.High);
		}

		public bool IsFUXFakeRealm
		{
			get { return isFUXFakeRealm; }
			set { isFUXFakeRealm = value; }
		}

        public bool IsReplayRealm
        {
            // Derived from id, so it needs an initialized instance like the other meta properties.
            get { return RealmID.IsReplay(id); }
        }

		public UnitManager UnitManager
		{
			get { return unitMgr; }
		}

		public CampaignManager CampaignManager
		{
			get { return campaignMgr; }
		}

		public BuildingManager BuildingManager
		{
			get { return buildingMgr; }
		}

		public TechnologyManager TechnologyManager
		{
			get { return techMgr; }
		}

		public SpellManager SpellManager
		{
			get { return spellMgr; }
		}
		public BuffBuildingManager BuffBuildingManager
		{
			get { return buffMgr; }
		}

		public InventoryManager InventoryManager 
		{
			get { return inventoryMgr; }
		}

		#endregion

		#region meta 

		public string id
		{
			// Before initialize, instance is null and these getters throw NullReferenceException.
			get { return instance.id; }
		}

		public string name
		{
			get { return instance.name; }
		}

		public RealmTemplate template
		{
			get { return instance.template; }
		}

		public Faction faction
		{
			get { return instance.faction; }
		}

		#endregion

		public void initialize(RealmInstance dataInstance)
		{
			instance = dataInstance;

			// The previous unit manager is unsubscribed before it is replaced, so only one unit
			// manager stays subscribed.
			if (unitMgr != null)
			{
				unitMgr.Unsubscribe();
			}
			// The buff manager must exist before BuildingManager, whose constructor registers buff
			// buildings with it.
			buffMgr = new BuffBuildingManager();
			techMgr = new TechnologyManager(this, instance.completedResearch);
			unitMgr = new UnitManager(this, instance.unitInstances, instance.warbandInstances);
			buildingMgr = new BuildingManager(this, instance.buildingInstances);
			campaignMgr = new CampaignManager(this, instance.questStatus, instance.skirmishStatus);
			spellMgr = new SpellManager(this, instance.spellInstances);
			// The inventory starts empty and is filled later through LoadInventory.
			inventoryMgr = new InventoryManager(this);

			// Runs only after every manager exists, since the technology manager holds a reference
			// to this realm.
			techMgr.VerifyBaseTechnologies(false);

		}

		public bool CheckRequirements(Requirements reqs)
		{
			// A requirement of zero or less is skipped, and the first unmet one returns false; the
			// stronghold check throws unless exactly one stronghold exists.
			if (reqs.strongholdLevel > 0 && buildingMgr.GetStrongholdLevel() < reqs.strongholdLevel)
			{
				return false;
			}
			// A bastion satisfies a barracks requirement, since the higher of the two levels is
			// compared.
			if (reqs.barracksLevel > 0 && buildingMgr.GetMaxBarracksOrBastionLevel() < reqs.barracksLevel)
			{
				return false;
			}
			if (reqs.trainingCenterLevel > 0 && buildingMgr.GetMaxTrainingCenterLevel() < reqs.trainingCenterLevel)
			{
				return false;
			}
			if (reqs.magicAcademyLevel > 0 && buildingMgr.GetMaxAcademyLevel() < reqs.magicAcademyLevel)
			{
				return false;
			}
			if (reqs.dependencies.Count > 0)
			{
				// Every listed dependency must be researched; an empty list passes.
				foreach (string dep in reqs.dependencies)
				{
					if (!techMgr.IsResearched(dep))
					{
						return false;
					}
				}
			}
			return true;
		}
		public bool HasTag(string tag)
		{
			return false;
		}
		/// <summary>
		/// One shared empty list serves every call to Tags.
		/// </summary>
		private static readonly List<string> EmptyTags = new List<string>(); 
		public IEnumerable<string> Tags()
		{
			return EmptyTags;
		}

		public RealmInstance data
		{
			get { return instance; }
		}

    public int GetReputation(Faction f)
		{
			int rep = 0;
			// A faction with no stored entry has reputation 0.
			if (!instance.reputation.TryGetValue(f, out rep))
			{
				return 0;
			}
			return rep;
		}
		public void UpdateReputation(Faction f, int delta)
		{
			if (f == Faction.NONE || f == Faction.ALL)
			{
				// NONE and ALL are not single factions, so they cannot hold reputation.
				throw new ArgumentException("Invalid faction provided: " + f);
			}
			int oldRep = 0;
			int newRep = 0;
			if (instance.reputation.ContainsKey(f))
			{
				oldRep = instance.reputation[f];
				newRep = oldRep + delta;
			}
			else
			{
				oldRep = 0;
				newRep = delta;
			}
			// Limit reputation to [-100, 100]
			newRep = Math.Max(newRep, MIN_REPUTATION);
			newRep = Math.Min(newRep, MAX_REPUTATION);
			// Example: 95 plus a delta of 10 stores 100, and the event reports old 95 and new 100.
			instance.reputation[f] = newRep;
			Dispatcher.FireEvent(this, new ReputationChangeEventArg(f, oldRep, newRep));
			this.MarkDirty();
		}
		public int CalculateQuestReputationChange(
			Faction f,
				QuestBattleInfo info,
			bool halfDestroyed,
			bool allDestroyed,
			bool strongholdDestroyed
		)
		{
			int bonus = 0;
			// Returns 0 when the quest's reputation rewards have no entry for this faction.
			if (info.ReputationRewards.TryGetValue(f, out bonus))
			{
				int realmLevel = (int)this.instance.level;
				// Each destruction outcome adds its own level-dependent amount, so the amounts
				// stack.
				bool anyDestroyed = halfDestroyed || allDestroyed || strongholdDestroyed;
				int value = 0;
				if (anyDestroyed)
				{
					if (halfDestroyed)
					{
						if (realmLevel < 50)
						{
							value += 1;
						}
						else
						{
							value += 2;
						}
					}
					if (allDestroyed)
					{
						if (realmLevel < 40)
						{
							value += 1;
						}
						else
						{
							value += 2;
						}
					}
					if (strongholdDestroyed)
					{
						if (realmLevel < 10)
						{
							value += 1;
						}
						else if (realmLevel < 58)
						{
							value += 2;
						}
						else
						{
							value += 3;
						}
					}
					// The realm's own faction gets an extra level-dependent amount.
					if (f == instance.faction)
					{
						if (realmLevel < 5)
						{
							value += 0;
						}
						else if (realmLevel < 30)
						{
							value += 1;
						}
						else if (realmLevel < 58)
						{
							value += 2;
						}
						else
						{
							value += 3;
						}
					}
					// Example at realm level 45 with half and stronghold destroyed for the realm's
					// own faction: 1 + 2 + 2 = 5, returned as 5 when it is the allied faction and
					// -5 otherwise.
					if (f == info.AlliedFaction)
					{
						return value;
					}
					else
					{
						return -value;
					}
				}
				else
				{
					// With nothing destroyed only the allied faction changes, e.g. level 20 gives
					// -2; every other faction falls through to 0.
					if (f == info.AlliedFaction)
					{
						if (realmLevel < 10)
						{
							value = -1;
						}
						else if (realmLevel < 40)
						{
							value = -2;
						}
						else if (realmLevel < 58)
						{
							value = -3;
						}
						else
						{
							value = -4;
						}
						return value;
					}
				}
			}
			return 0;
		}

		public int GetXP()
		{
			return (int)instance.xp;
		}
		public int GetXPForNextLevel()
		{
			// Required XP for the level after the current one.
			return XPLevelEngine.GetRequiredXPForLevel((int)instance.level + 1);
		}
		public int getCurLevelXPRequirement()
		{
			return XPLevelEngine.GetRequiredXPForLevel((int)instance.level);
		}
        public void EarnXP(int amount, XPSource source)
        {
            // Negative amounts throw, and zero returns before any event or dirty mark.
            if (amount < 0)
            {
                throw new ArgumentException("XP amount provided was <= 0: " + amount);
            }
            if (amount == 0)
            {
                return;
            }
            instance.xp += amount;
            MarkDirty();
            Dispatcher.FireEvent(this, new XPGainedEventArgs(amount, source));
            // The level is recomputed from total XP, so one gain can cross several levels; it then
            // fires a single event, and its rewards are looked up for the final level only.
            int newLevel = XPLevelEngine.GetLevelForXP((int)instance.xp);
            if (newLevel > (int)instance.level)
            {
                int oldLevel = (int)instance.level;
                instance.level = newLevel;
                // The previous level is kept so the event reports both the old and the new level.
                RealmLevelUpEventArgs realmLevelUpEvent = new RealmLevelUpEventArgs(newLevel, oldLevel, amount, source);
                realmLevelUpEvent.goldReward = XPLevelEngine.GetResourceRewardForLevel(newLevel, GameData.ResourceCurrency.GOLD);
                realmLevelUpEvent.ironiteReward = XPLevelEngine.GetResourceRewardForLevel(newLevel, GameData.ResourceCurrency.IRONITE);
                realmLevelUpEvent.crystalReward = XPLevelEngine.GetResourceRewardForLevel(newLevel, GameData.ResourceCurrency.CRYSTAL);
                realmLevelUpEvent.milestoneLevel = XPLevelEngine.IsMilestoneLevel(newLevel);

                Dispatcher.FireEvent(this, realmLevelUpEvent);
            }
            else if (newLevel < (int)instance.level)
            {
                // A lower computed level is applied with only a warning and no event.
                Debug.LogWarning("Realm level going down from " + this.instance.level + " to " + newLevel);
                this.instance.level = newLevel;
            }
        }

		public void MarkDirty()
		{
			MarkDirty(this);
		}
		public void MarkDirty(object sender)
		{
			// Without an explicit priority the low-priority event is used.
			MarkDirty(sender, RealmChangedEventArgs.Priority.Low);
		}
		public void MarkDirty(object sender, RealmChangedEventArgs.Priority priority)
		{
			// The change event fires before any reminder check, whether or not a reminder follows.
			Dispatcher.FireEvent(sender, priority == RealmChangedEventArgs.Priority.High ? immediateRealmChangedEvent : realmChangedEvent);

			if (!HasShownStrongholdUpgradeDialog)
			{
				Tweakables.LocalMessageSettings messageInfo = Singleton<Tweakables>.Instance.Messaging;
				if (messageInfo.ShouldShowUpgradeReminder(this.data))
				{
					// Keyed per realm id, so each realm tracks its own last reminder session.
					string playerPrefsPath = string.Format("StrongholdUpgradeDialogSeen_{0}", data.id);
					int currentSessionID = PlayerDataManager.Instance.GetAccount().stats.GetInt("SCT", 1);
					int lastDialogSessionID = UnityEngine.PlayerPrefs.GetInt(playerPrefsPath, 0);
					// Example: session counter 12 and last reminder at 9 give 3, enough when the
					// interval is 3; a realm never reminded reads 0.
					int sessionDiff = currentSessionID - lastDialogSessionID;
					if (sessionDiff >= messageInfo.GetUpgradeReminderSessionInterval(this.data))
					{
						// If we've already shown the upgrade reminder in this instance of the
						// game, don't do it again. This way, we don't waste any time tracking state.
						RealmViewHUDManager[] managers = Singleton<GameManager>.Instance.
							GetComponentsInChildren<RealmViewHUDManager>();
						// With no HUD manager, or more than one, nothing is scheduled or stored,
						// and the check repeats on the next MarkDirty.
						if (managers != null && managers.Length == 1)
						{
							// The dialog is deferred until the HUD manager is inactive, and the
							// session is stored right away so the interval counts from now.
							managers[0].CallWhenInactive(ShowStrongholdUpgradeDialog);
							HasShownStrongholdUpgradeDialog = true;
							UnityEngine.PlayerPrefs.SetInt(playerPrefsPath, currentSessionID);
						}
					}
				}
			}
		}

		private int GetStrongholdUpgradeGoldCost()
		{
			BuildingInstance stronghold = this.BuildingManager.FindFirstBuildingByTag("stronghold");
			if (stronghold == null)
			{
				// Returns -1 when there is no stronghold, no upgrade cost list, or no gold entry
				// in it.
				return -1;
			}
			List<ResourceCost> upgradeCosts = stronghold.GetUpgradeCosts();
			if (upgradeCosts == null)
			{
				return -1;
			}
			ResourceCost goldCost = upgradeCosts.Find(delegate(ResourceCost c)
			{
				return c.resource == ResourceCurrency.GOLD;
			});
			if (goldCost == null)
			{
				return -1;
			}
			return goldCost.cost;
		}

		/// <summary>
		/// Records that a package with the given identifier was purchased from the Store.
		/// </summary>
		/// <param name="pkgIdentifier">The package identifier of the package.</param>
		public void RecordPackagePurchase(string pkgIdentifier)
		{
			List<string> records = GetBoughtPackages();
			if (!records.Contains(pkgIdentifier))
			{
				// Ignore duplicates.
				records.Add(pkgIdentifier);
				SetBoughtPackages(records);
			}
		}
		/// <summary>
		/// Determines whether the user has purchased a package with the given identifier.
		/// </summary>
		/// <param name="pkgIdentifier">The package identifier of the package.</param>
		public bool HasBoughtPackage(string pkgIdentifier)
		{
			return GetBoughtPackages().Contains(pkgIdentifier);
		}
		/// <summary>
		/// Gets the list of purchases previously performed by the player.
		/// </summary>
		private List<string> GetBoughtPackages()
		{
			List<string> records = new List<string>();
			// Stored under "bpacks" as ids joined by '|', e.g. "a|b" yields ["a", "b"]; a missing
			// or empty value yields an empty list.
			string rec = data.prefs.GetString("bpacks", string.Empty);
			if (!string.IsNullOrEmpty(rec))
			{
				records.AddRange(rec.Split('|'));
			}
			return records;
		}
		private void SetBoughtPackages(List<string> records)
		{
			// Writes the whole joined list back to the realm's prefs, replacing the previous
			// value.
			data.prefs["bpacks"] = string.Join("|", records.ToArray());
		}

		private void ShowStrongholdUpgradeDialog()
		{
			RealmViewHUDManager[] managers = Singleton<GameManager>.Instance.GetComponentsInChildren<RealmViewHUDManager>();
			if (managers != null && managers.Length == 1)
			{
				managers[0].Transition(RealmViewHUDManager.Panels.UpgradeStronghold, RealmViewHUDManager.PanelActions.Show );
			}
		}

		public void RemoveGuildHallUnits()
		{
			BuildingInstance guildHall = this.BuildingManager.FindFirstBuildingByTag("guild_hall");
			// Does nothing when there is no guild hall or no unit manager.
			if (guildHall != null && this.UnitManager != null)
			{
				RemoveGuildHallUnits(this.UnitManager.FindUnitsByLocation(guildHall.id));
			}
		}
		public void RemoveGuildHallUnits(IList<UnitInstance> units)
		{
			for (int i = 0; i < units.Count; i++)
			{
				// Each unit leaves the unit manager, the realm's guild hall data when present,
				// and, for the active realm in a guild, the player's own member record.
				this.UnitManager.RemoveUnit(units[i]);
				if (this.data.guildHallData != null)
				{
					this.data.guildHallData.RemoveUnit(units[i]);
				}
				PlayerDataManager pdm = PlayerDataManager.Instance;
				if (pdm.IsActiveRealm(this) && pdm.Guild != null)
				{
					GuildMemberData member = pdm.Guild.GetMember(pdm.GetAccount().id);
					if (member != null && member.ghd != null)
					{
						member.ghd.RemoveUnit(units[i]);
					}
				}
			}
		}
		/// <summary>
		/// Throws when the realm has no guild hall. For each template, up to count matching units
		/// are queued, and no unit is queued twice.
		/// </summary>
		public void RemoveGuildHallUnits(IList<UnitTemplateByLevel> unitTemplates)
		{
			BuildingInstance guildHall = this.BuildingManager.FindFirstBuildingByTag("guild_hall");
			IList<UnitInstance> availableUnits = this.UnitManager.FindUnitsByLocation(guildHall.id);
			ELNERO_List<UnitInstance> unitsToRemove = new ELNERO_List<UnitInstance>();
			for (int i = 0; i < unitTemplates.Count; i++)
			{
				UnitTemplateByLevel tmplt = unitTemplates[i];
				int found = 0;
				for (int j = 0; j < availableUnits.Count && found < tmplt.count; j++)
				{
					UnitInstance unit = availableUnits[j];
					// Units match on the same template reference and level; e.g. two entries each
					// asking for two archers at level 2, with three such units, queue units one
					// and two, then only unit three.
					if (unit.template == tmplt.template && unit.level == tmplt.level && !unitsToRemove.Contains(unit))
					{
						unitsToRemove.Add(unit);
						found++;
					}
				}
			}
			// Removal happens after the scan, so the list of available units does not change while
			// it is searched.
			RemoveGuildHallUnits(unitsToRemove);
		}
	}
}
