/*
 * Fills an info panel for one battlegrounds hex tile. SetData stores the tile and sends LOOT or
 * SUMMON_GATE tiles to ShowSpecialInfo and all others to ShowTerrainInfo. Both call Clear first to
 * hide the optional rows, then set the title, description, hex icon and rows. Show repositions the
 * text table. OnShowFinished starts the once-per-second expiry countdown by name, and Hide stops
 * it by the same name. The hex icon card is fetched from ObjectManager on first use and reused
 * afterwards.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GarleVel.Utils;

public class BattlegroundsTileDialog : HUDPrefabItem
{
	public ELNERO_UILabel title;
	public ELNERO_UILabel description;
	public GameObject hexIconParent;
	public UITable textTable;
	public GameObject line1;
	public ELNERO_UILabel line1Label;
	public ELNERO_UILabel line1Value;
	public GameObject line2;
	public ELNERO_UILabel line2Label;
	public ELNERO_UILabel line2Value;
	public GameObject conqBonus;
	public ELNERO_UILabel conqBonusLabel;
	public ELNERO_UILabel conqBonusTime;
	public GameObject resourceRemaining;
	public ELNERO_UILabel resourceRemainingLabel;
	public ELNERO_UILabel resourceRemainingTime;

	/// <summary>
	/// The tile last passed to SetData. UpdateExpiryTime reads it, so SetData has to run before
	/// OnShowFinished.
	/// </summary>
	GameData.BattlegroundsTileInstance tileData;

	GUIBGHexSprite mHexIcon;
	/// <summary>
	/// On first access, obtains a "BattlegroundsHexSpriteCard" object, parents it under
	/// hexIconParent and calls LocalPRSReset on its transform; later accesses return the same
	/// instance.
	/// </summary>
	GUIBGHexSprite hexIcon
	{
		get
		{
			if(mHexIcon == null)
			{
				mHexIcon = Singleton<ObjectManager>.Instance.GetObject("BattlegroundsHexSpriteCard").GetComponent<GUIBGHexSprite>();
				mHexIcon.transform.parent = hexIconParent.transform;
				mHexIcon.transform.LocalPRSReset();
			}
			return mHexIcon;
		}
	}

	public void SetData(GameData.BattlegroundsTileInstance tile)
	{
		tileData = tile;
		// A tile that matches either LOOT or SUMMON_GATE gets the special layout; every other tile
		// gets the terrain layout.
		if (tile.IsSpecial(GameData.BattlegroundsSpecialTile.LOOT) || 
		    tile.IsSpecial(GameData.BattlegroundsSpecialTile.SUMMON_GATE))
		{
			ShowSpecialInfo();
		}
		else
		{
			ShowTerrainInfo();
		}
	}

	public override void Hide ()
	{
		// Uses the string overload because the coroutine is started by name; in Unity,
		// StopCoroutine(string) only stops coroutines started with StartCoroutine(string).
		StopCoroutine ("UpdateExpiryTime");
		base.Hide ();
	}

	/// <summary>
	/// Resets the optional rows before each layout. The first call also creates the hex icon
	/// through the property.
	/// </summary>
	void Clear()
	{
		hexIcon.background.SetActive(false);
		line1.SetActive(false);
		line2.SetActive(false);
		conqBonus.SetActive(false);
		resourceRemaining.SetActive(false);
	}

	void ShowSpecialInfo()
	{
		Clear();

		string titleText = LanguageManager.TryAndGetLocString("battlegrounds.tileDialog.resourceDesc", "Currently occupied by {0}");
		description.text = string.Format(titleText, LanguageManager.GetFactionString(tileData.owner));
		description.gameObject.SetActive(true);
		hexIcon.Setup(tileData.special);

		hexIcon.Setup (tileData.terrain, tileData.owner, false, false);
		hexIcon.ShowBackground = true;
		
		// The conqueror row appears only while time remains. The seconds are truncated by the int
		// cast, so 90.7 seconds shows as 90.
		if(tileData.ConquerorBonusExpiry > System.TimeSpan.Zero)
		{
			conqBonus.SetActive(true);
			conqBonusLabel.text = string.Format(LanguageManager.TryAndGetLocString("battlegrounds.tileDialog.conqBonusTimeleft.label"), LanguageManager.GetFactionString(tileData.owner));
			int timeLeft = (int)tileData.ConquerorBonusExpiry.TotalSeconds;
			conqBonusTime.text = timeLeft.TimeDurationToString(" ");
		}
		// With no special value, the panel keeps only the description, the icon and any conqueror
		// row.
		if (tileData.special == GameData.BattlegroundsSpecialTile.NONE)
		{
			return;
		}
		if (tileData.IsSpecial(GameData.BattlegroundsSpecialTile.SUMMON_GATE))
		{
			string titleString = LanguageManager.TryAndGetLocString("battlegrounds.tileDialog.summonGateTile", "Summon Gate {0} {1}");
			string region = LanguageManager.TryAndGetString(tileData.location.region);
			string zone = LanguageManager.TryAndGetString(tileData.location.zone);
			title.text = string.Format(titleString, zone, region);
			line1.gameObject.SetActive(true);
			line1Label.text = LanguageManager.TryAndGetLocString("battlegrounds.tileDialog.summonGateStatus", "Status:");
			line1Value.text = LanguageManager.TryAndGetLocString("battlegrounds.tileDialog.summonGateActive", "Active");
			line2.gameObject.SetActive(true);
			line2Label.text = LanguageManager.TryAndGetLocString("battlegrounds.tileDialog.summonGateLinkedGates", "Linked Gates:");
			line2Value.text = LanguageManager.TryAndGetLocString("battlegrounds.tileDialog.summonGateAll", "All");
		}
		else
		{
			// Defaults: a bonus of 2 is used if the tile is neither ironite nor gold loot, and a
			// size of 0 stays when no outpost level matches.
			GameData.ResourceCurrency resType = GameData.ResourceCurrency.UNDEFINED;
			int resProductionBonus = 2;
			string resSizeTextID = "battlegrounds.tileDialog.resourceSize.small";
			int resSizeInt = 0;
			if (tileData.IsSpecial(GameData.BattlegroundsSpecialTile.IRONITE_LOOT))
			{
				resType = GameData.ResourceCurrency.IRONITE;
				// The world buff is scaled by 100, rounded and shown as a whole percent; for
				// example, 0.15 becomes 15.
				resProductionBonus = System.Convert.ToInt32(System.Math.Round(Singleton<BattlegroundsRules>.Instance.GetSpecialRule(tileData.special).GetWorldBuff(GameData.BattlegroundsWorldBuff.IRONITE_PRODUCTION)*100.0f));
				switch (tileData.special)
				{
					case GameData.BattlegroundsSpecialTile.IRONITE_OUTPOST_1:
						resSizeTextID = "battlegrounds.tileDialog.resourceSize.small";
						resSizeInt = 1;
						break;
					case GameData.BattlegroundsSpecialTile.IRONITE_OUTPOST_2:
						resSizeTextID = "battlegrounds.tileDialog.resourceSize.medium";
						resSizeInt = 2;
						break;
					case GameData.BattlegroundsSpecialTile.IRONITE_OUTPOST_3:
						resSizeTextID = "battlegrounds.tileDialog.resourceSize.large";
						resSizeInt = 3;
						break;
				}
			}
			else if (tileData.IsSpecial(GameData.BattlegroundsSpecialTile.GOLD_LOOT))
			{
				resType = GameData.ResourceCurrency.GOLD;
				resProductionBonus = System.Convert.ToInt32(System.Math.Round(Singleton<BattlegroundsRules>.Instance.GetSpecialRule(tileData.special).GetWorldBuff(GameData.BattlegroundsWorldBuff.GOLD_PRODUCTION)*100.0f));
				switch (tileData.special)
				{
					case GameData.BattlegroundsSpecialTile.GOLD_OUTPOST_1:
						resSizeTextID = "battlegrounds.tileDialog.resourceSize.small";
						resSizeInt = 1;
						break;
					case GameData.BattlegroundsSpecialTile.GOLD_OUTPOST_2:
						resSizeTextID = "battlegrounds.tileDialog.resourceSize.medium";
						resSizeInt = 2;
						break;
					case GameData.BattlegroundsSpecialTile.GOLD_OUTPOST_3:
						resSizeTextID = "battlegrounds.tileDialog.resourceSize.large";
						resSizeInt = 3;
						break;
				}
			}
			
			
			string titleString = LanguageManager.TryAndGetLocString("battlegrounds.tileDialog.resourceTitle", "{0} {1} {2} Resource ({3})");
			string region = LanguageManager.TryAndGetString(tileData.location.region);
			string zone = LanguageManager.TryAndGetString(tileData.location.zone);
			
			// The size key doubles as its own fallback text.
			string resSize = LanguageManager.TryAndGetLocString(resSizeTextID, resSizeTextID);
			title.text = string.Format(titleString, zone, region, LanguageManager.TryAndGetResourceString(resType), resSize);
			line1.gameObject.SetActive(true);
			line1Label.text = LanguageManager.TryAndGetLocString("battlegrounds.tileDialog.resourceBonusLabel", "Home Realm Bonus:");
			string strFormat = LanguageManager.TryAndGetLocString("battlegrounds.tileDialog.resourceMiningBuff", "+{0}% {1} Mining Speed");
			line1Value.text = string.Format(strFormat, resProductionBonus, LanguageManager.TryAndGetResourceString(resType, resType.ToString()));

			// A value of -1 or below means the resource has no timer. Size-1 outposts say the
			// resource depletes, and any other size, including 0, says it downgrades.
			if(tileData.specialExpiryTimeInSeconds > -1)
			{
				string label = string.Empty;
				if(resSizeInt == 1)
				{
					label = LanguageManager.TryAndGetLocString ("battlegrounds.tileDialog.resourceRemaining", "Resource depletes in:");
				}
				else
				{
					label = LanguageManager.TryAndGetLocString ("battlegrounds.tileDialog.resourceDowngrading", "Resource downgrades in:");
				}
				resourceRemaining.SetActive (true);
				resourceRemainingLabel.text = label;
				resourceRemainingTime.text = tileData.specialExpiryTimeInSeconds.TimeDurationToString (" ");
			}
		}
	}

	public override void Show ()
	{
		base.Show ();
		textTable.Reposition ();
	}

	public override void OnShowFinished ()
	{
		base.OnShowFinished ();
		StartCoroutine ("UpdateExpiryTime");
	}

	/// <summary>
	/// One wait object is shared by every tick of the countdown.
	/// </summary>
	WaitForSeconds waitFor1Secs = new WaitForSeconds(1);
	/// <summary>
	/// Re-reads specialExpiryTimeInSeconds each second while it is positive. Once it reaches 0 the
	/// label shows "Depleted". Nothing runs if the value was below 0 at the start.
	/// </summary>
	IEnumerator UpdateExpiryTime()
	{
		if (tileData.specialExpiryTimeInSeconds > -1) 
		{
			while(tileData.specialExpiryTimeInSeconds > 0)
			{
				resourceRemainingTime.text = tileData.specialExpiryTimeInSeconds.TimeDurationToString (" ");
				yield return waitFor1Secs;
			}

			resourceRemainingTime.text = LanguageManager.TryAndGetLocString ("battlegrounds.tileDialog.resourceDepleted", "Depleted");
		}
	}

	void ShowTerrainInfo()
	{
		Clear();
		
		string titleString = LanguageManager.TryAndGetLocString("battlegrounds.battleDialog.title", "{0} {1}");
		// Terrain tiles take zone and region directly from the tile, while special tiles read them
		// from tile.location.
		string zone = LanguageManager.TryAndGetString(tileData.zone);
		string region = LanguageManager.TryAndGetString(tileData.region);
		title.text = string.Format(titleString, zone, region);
		
		GameData.Faction playerFaction = PlayerDataManager.Instance.GetAccount().bgFaction;
		int battleChance = PlayerDataManager.Instance.battlegrounds.GetFactionWinPercentage(tileData, playerFaction);
		// The win-points line appears only when the player's faction does not own the tile and the
		// percentage is 0 or more; for example, 60 reads "... need 60% of the points ...".
		if ((playerFaction != tileData.owner) && ( battleChance > -1))
		{
			description.gameObject.SetActive(true);
			string descriptionString = LanguageManager.TryAndGetLocString("battlegrounds.tileDialog.terrainDesc", "{0} need {1}% of the points to win a Battle");
			description.text = string.Format(descriptionString, LanguageManager.GetFactionString(playerFaction), battleChance);
		}
		else
		{
			description.gameObject.SetActive(false);
		}
		line1Label.text = LanguageManager.TryAndGetLocString("battlegrounds.occupiedBy.label", "Occupied by:");
		line1Value.text = LanguageManager.GetFactionString(tileData.owner);
		line1.gameObject.SetActive(true);
		// Terrain tiles pass true for both flags, while the special layout passes false for both.
		hexIcon.Setup (tileData.terrain, tileData.owner, true, true);
		hexIcon.ShowBackground = true;
		
		if(tileData.ConquerorBonusExpiry > System.TimeSpan.Zero)
		{
			conqBonus.SetActive(true);
			conqBonusLabel.text = string.Format(LanguageManager.TryAndGetLocString("battlegrounds.tileDialog.conqBonusTimeleft.label"), LanguageManager.GetFactionString(tileData.owner));
			int timeLeft = (int)tileData.ConquerorBonusExpiry.TotalSeconds;
			conqBonusTime.text = timeLeft.TimeDurationToString(" ");
		}
	}

	/// <summary>
	/// Closing is handed to the world map, which decides which panel is current.
	/// </summary>
	public void CancelClicked()
	{
		WorldMapHUDManager worldHUD = Manager.GetPanel(RealmViewHUDManager.Panels.WorldMap) as WorldMapHUDManager;
		worldHUD.CloseCurrentPanel();
	}
}
