/*
 * Fills a battlegrounds summary message with each faction's tile counts over the past seven days.
 * Assigning the message property triggers the refresh, but the figures come from the player's
 * battlegrounds data, not from the message. UpdateStats ranks the three factions, picks a
 * headline, writes each rank's count and signed change, and moves each faction's sprite under its
 * rank's slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BattlegroundsOverviewPassiveMessage : PassiveMessageBase
{
	const string DEFAULT_TEXT_COLOR = "color.text.default";
	const string PLUS_TEXT_COLOR = "color.text.green";
	const string MINUS_TEXT_COLOR = "color.text.red";

	public ELNERO_UILabel title;
	public ELNERO_UILabel firstControlledLabel;
	public ELNERO_UILabel firstChangeLabel;
	public ELNERO_UILabel secondControlledLabel;
	public ELNERO_UILabel secondChangeLabel;
	public ELNERO_UILabel thirdControlledLabel;
	public ELNERO_UILabel thirdChangeLabel;

	public UISprite dwarfSprite;
	public UISprite humanSprite;
	public UISprite teguSprite;

	public Transform firstSpriteParent;
	public Transform secondSpriteParent;
	public Transform thirdSpriteParent;

	#region implemented abstract members of PassiveMessageBase
	public override GameData.SystemInboxMessage message {
		get {
			return base.message;
		}
		set {
			base.message = value;
			UpdateStats();
		}
	}

	/// <summary>
	/// Builds the instance through the base factory and links it to the given controller; a null
	/// result is passed back unchanged.
	/// </summary>
	public static BattlegroundsOverviewPassiveMessage Create( PassiveMessageControllerBase passiveController) {
		BattlegroundsOverviewPassiveMessage instance = PassiveMessageBase.Create<BattlegroundsOverviewPassiveMessage>();

		if( instance != null ) {
			instance.mController = passiveController;
		}
		return instance;
	}
	#endregion
	
	private void UpdateStats() {
			// Each entry pairs a faction's tiles held (First) with its change since the cutoff
			// (Second); the code reads all three factions and three ranks, so every entry must be
			// present.
			var dict = PlayerDataManager.Instance.battlegrounds.GetTilesControlledAndChanged( DateTime.UtcNow.AddDays(-7));
			var dwarfAmount = dict[GameData.Faction.DWARVES];
			var humanAmount = dict[GameData.Faction.HUMANS];
			var teguAmount = dict[GameData.Faction.TEGU];
			var factionList = dict.ToList();
			// Orders by tiles held, highest first, breaking ties by the larger change; for example
			// (40, 2) ranks above (40, -1), which ranks above (35, 9).
			factionList.Sort(delegate(KeyValuePair<GameData.Faction, Tuple<int, int>> a, KeyValuePair<GameData.Faction, Tuple<int, int>> b)
			 {
				if(a.Value.First == b.Value.First)
					return b.Value.Second.CompareTo(a.Value.Second);
				return b.Value.First.CompareTo(a.Value.First);
			});

			GameData.Faction firstFaction = factionList[0].Key;
			int firstFactionNumTiles = factionList[0].Value.First;

			int yesterdayDwarfTiles = dict[GameData.Faction.DWARVES].Second;
			int yesterdayHumanTiles = dict[GameData.Faction.HUMANS].Second;
			int yesterdayTeguTiles = dict[GameData.Faction.TEGU].Second;

			#region determineWhoTookOverFaction
			// The faction with the largest Second wins, starting from the dwarves; the strict
			// comparisons mean a tie keeps the earlier of dwarves, humans, tegu.
			var factionTookOver = GameData.Faction.DWARVES;

			// This is Second as a percentage of the tiles held before it (First - Second), with a zero
			// Second counting as 0. For example, First 46 and Second 6 give 6 / (46 - 6) * 100 = 15.
			float dwarfPercentage = yesterdayDwarfTiles != 0 ? (float)yesterdayDwarfTiles / (dwarfAmount.First - yesterdayDwarfTiles) * 100 : 0;
			float humanPercentage = yesterdayHumanTiles != 0 ? (float)yesterdayHumanTiles / (humanAmount.First - yesterdayHumanTiles) * 100 : 0;
			float teguPercentage = yesterdayTeguTiles != 0 ? (float)yesterdayTeguTiles / (teguAmount.First - yesterdayTeguTiles) * 100 : 0;

			// setup default
			var highestPercentage = dwarfPercentage;
			var highestFactionAmount = yesterdayDwarfTiles;
			// lowestFactionAmount starts as the human value and takes the old leader's value
			// whenever a new leader is found; with Seconds of 2, 3 and 5 for dwarves, humans and
			// tegu it ends at 3 while the highest is 5.
			var lowestFactionAmount = yesterdayHumanTiles;

			// compare results
			if (yesterdayHumanTiles > highestFactionAmount) { 
				lowestFactionAmount = highestFactionAmount;
				highestFactionAmount = yesterdayHumanTiles; 
				factionTookOver = GameData.Faction.HUMANS; 
			}
			
			if (yesterdayTeguTiles > highestFactionAmount) { 
				lowestFactionAmount = highestFactionAmount; 
				highestFactionAmount = yesterdayTeguTiles; 
				factionTookOver = GameData.Faction.TEGU; 
			}
			
			// The highest percentage is taken across all factions and is not tied to the faction
			// chosen above.
			if (humanPercentage > highestPercentage) 
				highestPercentage = humanPercentage;
			
			if (teguPercentage > highestPercentage) 
				highestPercentage = teguPercentage;
			

			#endregion

			// The take-over headline needs at least 15 percent and a leader above the tracked
			// lower value; dwarves and humans both at 5 fall back to naming the top-ranked
			// faction.
			if ( highestPercentage >= 15 && highestFactionAmount > lowestFactionAmount)
				title.text = string.Format(Localization.Get("battlegrounds.overview.tookovermosttiles"), LanguageManager.GetFactionString(factionTookOver), highestFactionAmount.ToString());
			else
				title.text = string.Format(Localization.Get("battlegrounds.overview.holdmosttiles"), LanguageManager.GetFactionString(firstFaction), firstFactionNumTiles.ToString());

			firstControlledLabel.text = factionList[0].Value.First.ToString();
			secondControlledLabel.text = factionList[1].Value.First.ToString();
			thirdControlledLabel.text = factionList[2].Value.First.ToString();

			// figure out how much we have changed over the period
			String format = "{0}{1}";
			var changed = factionList[0].Value.Second;
			// A positive change gets a plus sign and green, a negative one keeps its minus sign
			// and is red, and zero shows as 0 in the default color.
			firstChangeLabel.text = changed != 0 ? string.Format(format, (changed <= 0 ? string.Empty : "+"), changed.ToString()): changed.ToString();
			firstChangeLabel.SetStyleColor(changed != 0 ? (changed <= 0 ? MINUS_TEXT_COLOR : PLUS_TEXT_COLOR) : DEFAULT_TEXT_COLOR );

			changed = factionList[1].Value.Second;
			secondChangeLabel.text = changed != 0 ? string.Format(format, (changed <= 0 ? string.Empty : "+"), changed.ToString()): changed.ToString();
			secondChangeLabel.SetStyleColor(changed != 0 ? (changed <= 0 ? MINUS_TEXT_COLOR : PLUS_TEXT_COLOR) : DEFAULT_TEXT_COLOR );
			changed = factionList[2].Value.Second;

			thirdChangeLabel.text = changed != 0 ? string.Format(format, (changed <= 0 ? string.Empty : "+"), changed.ToString()): changed.ToString();
			thirdChangeLabel.SetStyleColor(changed != 0 ? (changed <= 0 ? MINUS_TEXT_COLOR : PLUS_TEXT_COLOR) : DEFAULT_TEXT_COLOR );

			// Each faction's sprite is moved under its rank's slot and centred there.
			switch (factionList[0].Key) {
			case GameData.Faction.DWARVES:
				dwarfSprite.transform.parent = firstSpriteParent;
				dwarfSprite.transform.localPosition = Vector3.zero;
				break;

			case GameData.Faction.HUMANS:
				humanSprite.transform.parent = firstSpriteParent;
				humanSprite.transform.localPosition = Vector3.zero;
				break;

			case GameData.Faction.TEGU:
				teguSprite.transform.parent = firstSpriteParent;
				teguSprite.transform.localPosition = Vector3.zero;
				break;
			}

			switch (factionList[1].Key) {
			case GameData.Faction.DWARVES:
				dwarfSprite.transform.parent = secondSpriteParent;
				dwarfSprite.transform.localPosition = Vector3.zero;
				break;
				
			case GameData.Faction.HUMANS:
				humanSprite.transform.parent = secondSpriteParent;
				humanSprite.transform.localPosition = Vector3.zero;	
				break;
				
			case GameData.Faction.TEGU:
				teguSprite.transform.parent = secondSpriteParent;
				teguSprite.transform.localPosition = Vector3.zero;
				break;
			}

			switch (factionList[2].Key) {
			case GameData.Faction.DWARVES:
				dwarfSprite.transform.parent = thirdSpriteParent;
				dwarfSprite.transform.localPosition = Vector3.zero;
				break;
				
			case GameData.Faction.HUMANS:
				humanSprite.transform.parent = thirdSpriteParent;
				humanSprite.transform.localPosition = Vector3.zero;	
				break;
				
			case GameData.Faction.TEGU:
				teguSprite.transform.parent = thirdSpriteParent;
				teguSprite.transform.localPosition = Vector3.zero;
				break;
			}
	}
}
