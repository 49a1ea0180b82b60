using System.Collections.Generic;
using GameData;
using GarleVel.Player;
using GarleVel.Realm;

/// <summary>
/// Awards the player's achievements. Each achievement template names an account stat and, per
/// level, the value that stat must reach; a level is earned once the stat reaches it.
/// </summary>
public class AchievementProcessor
{
	private PlayerAccount account;

	public AchievementProcessor(PlayerAccount account)
	{
		this.account = account;
	}

	/// <summary>
	/// Raises the account's achievement stats to what the realm already shows (its level and its
	/// battle counters), so progress made before the stat was tracked counts.
	/// </summary>
	public void SetupInitialAchievementStatsForRealm(Realm realm)
	{
		if (realm == null || realm.data == null) {
			return;
		}
		IList<AchievementTemplate> templates = ResourceManager.Instance.TemplateDatabase.LookupAllAchievements();
		for (int i = 0; i < templates.Count; i++) {
			AchievementTemplate template = templates[i];
			if (string.IsNullOrEmpty(template.statKey)) {
				continue;
			}
			int realmValue = GetRealmValue(template.type, realm.data);
			if (realmValue > account.stats.GetInt(template.statKey, 0)) {
				account.stats[template.statKey] = realmValue;
			}
		}
	}

	/// <summary>
	/// Records every achievement level whose stat is reached and not yet earned, and tells the
	/// listeners (the change watcher sends them to the server).
	/// </summary>
	public void EvaluateAchievements()
	{
		AchievementChangeEventArg change = new AchievementChangeEventArg();
		IList<AchievementTemplate> templates = ResourceManager.Instance.TemplateDatabase.LookupAllAchievements();
		for (int i = 0; i < templates.Count; i++) {
			AchievementTemplate template = templates[i];
			if (string.IsNullOrEmpty(template.statKey)) {
				continue;
			}
			int statValue = account.stats.GetInt(template.statKey, 0);
			foreach (AchievementLevelInfo level in template.achievementLevels.Values) {
				if (level.level > 0 && statValue >= level.requiredValue && !account.HasAchievement(template, level.level)) {
					change.earnedAchievements.Add(new EarnedAchievement(template, level.level));
				}
			}
		}
		if (change.earnedAchievements.Count > 0) {
			account.AddCompletedAchievements(change.earnedAchievements);
			Dispatcher.FireEvent(this, change);
		}
	}

	private static int GetRealmValue(AchievementType type, RealmInstance data)
	{
		switch (type) {
			case AchievementType.LEVEL:
				return data.level;
			case AchievementType.BATTLE_WON:
				return data.stats.GetInt("TV", 0);
			case AchievementType.PVP_BATTLE_COMPLETE:
				return data.stats.GetInt("TPB", 0);
			case AchievementType.PVP_BATTLE_WON:
				return data.GetStatTotalPVPWins();
			case AchievementType.BG_BATTLE_COMPLETE:
				return data.stats.GetInt("TBB", 0);
			case AchievementType.BG_BATTLE_WON:
				return data.GetStatTotalBGWins();
			default:
				return 0;
		}
	}
}
