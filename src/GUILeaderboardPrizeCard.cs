/*
 * Fills one leaderboard prize card from a RewardTier. SetReward totals the gold, ironite and
 * crystal rewards and keeps one building reward. SetRow then shows each currency row only when its
 * total is above zero, and the building row shows when a template is found for it.
 */
using UnityEngine;
using GameData;
using GarleVel.Utils;

/// <summary>
/// One prize tier in a leaderboard's prize list: the placings it covers and the gold, ironite,
/// crystals and building they win. Rows for rewards the tier does not give are hidden.
/// </summary>
public class GUILeaderboardPrizeCard : ELNERO_MonoBehaviour
{
	public ELNERO_UILabel positionLabel;
	public UITable rewardTable;
	public GameObject goldGo;
	public ELNERO_UILabel goldLabel;
	public GameObject ironiteGo;
	public ELNERO_UILabel ironiteLabel;
	public GameObject crystalGo;
	public ELNERO_UILabel crystalLabel;
	public GameObject buildingGo;
	public UIBuildingSprite buildingSprite;
	public ELNERO_UILabel buildingLabel;

	public void SetReward(RewardTier tier)
	{
		positionLabel.text = tier.position;

		int gold = 0;
		int ironite = 0;
		int crystals = 0;
		GameReward building = null;
		// Rewards of the same currency add up. Of several building rewards, only the last one is
		// kept.
		for (int i = 0; i < tier.rewards.Count; i++) {
			GameReward reward = tier.rewards[i];
			switch (reward.type) {
			case RewardType.GOLD:
				gold += reward.qty;
				break;
			case RewardType.IRONITE:
				ironite += reward.qty;
				break;
			case RewardType.CRYSTALS:
				crystals += reward.qty;
				break;
			case RewardType.BUILDING:
				building = reward;
				break;
			}
		}

		SetRow(goldGo, goldLabel, gold);
		SetRow(ironiteGo, ironiteLabel, ironite);
		SetRow(crystalGo, crystalLabel, crystals);

		if (buildingGo != null) {
			// With no building reward, or a tid the database cannot find, the building row is
			// hidden.
			BuildingTemplate template = building != null ? ResourceManager.Instance.TemplateDatabase.LookupBuilding(building.tid) : null;
			buildingGo.SetActive(template != null);
			if (template != null) {
				if (buildingSprite != null) {
					buildingSprite.SetSprite(template, building.lvl);
				}
				if (buildingLabel != null) {
					// For example, qty 3 shows "3x" before the name, while qty 1 shows the name
					// alone.
					buildingLabel.text = building.qty > 1 ? string.Format("{0}x {1}", building.qty, template.ItemName) : template.ItemName;
				}
			}
		}

		if (rewardTable != null) {
			// This runs after rows are shown or hidden, so the table lays itself out again.
			rewardTable.Reposition();
		}
	}

	private void SetRow(GameObject row, ELNERO_UILabel label, int amount)
	{
		if (row != null) {
			// A zero total hides the row, but its label is still set.
			row.SetActive(amount > 0);
		}
		if (label != null) {
			label.text = Text.FormatInteger(amount, " ");
		}
	}
}
