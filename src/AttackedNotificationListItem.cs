/*
 * Fills one row of the attacked dialog from a battle inbox message with the opponent's name and
 * level, the time since the battle and a faction icon.
 */
using System;
using GarleVel.Utils;
using UnityEngine;

public class AttackedNotificationListItem : ELNERO_MonoBehaviour
{
	public ELNERO_UILabel NameLabel;
	public UISprite FactionSprite;
	public ELNERO_UILabel LevelLabel;
	public ELNERO_UILabel TimeLabel;

	public void SetInfo(GameData.BattleInboxMessage message)
	{
		this.NameLabel.text = message.opposingPlayerName;
		this.LevelLabel.text = message.opposingPlayerLevel.ToString();
		// Elapsed time is UTC now minus battleTime, truncated to whole seconds before it is
		// formatted.
		this.TimeLabel.text = string.Format(Localization.Get("attackedDialog.time"), TimeUtils.TimeDurationToString((int)(DateTime.UtcNow - message.battleTime).TotalSeconds));
		switch (message.opposingRealmFaction)
		{
		case GameData.Faction.DWARVES:
			this.FactionSprite.spriteName = GameData.IconMappings.GetIcon("faction_dwarf");
			break;
		case GameData.Faction.HUMANS:
			this.FactionSprite.spriteName = GameData.IconMappings.GetIcon("faction_human");
			break;
		case GameData.Faction.TEGU:
			this.FactionSprite.spriteName = GameData.IconMappings.GetIcon("faction_tegu");
			break;
		// Any faction other than the three listed gets the empty icon.
		default:
			this.FactionSprite.spriteName = GameData.IconMappings.GetIcon("empty");
			break;
		}
	}
}
