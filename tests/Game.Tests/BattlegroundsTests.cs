using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using GameData;
using GameServerStandIn;
using GameStart;
using UnityEngine;
using Xunit;

// Battlegrounds after a boot against the game-server stand-in: the world loads into the game's battlegrounds data, the
// player joins from the world map's welcome, chooses a difficulty, votes and fights for a contested tile, the battle's
// result counts for the faction and the player's standing shows on the leaderboard.
[Collection("Engine")]
public class BattlegroundsTests
{
	// The bar's battlegrounds button opens the map on the welcome; Battle Now, then Play As joins with the active realm.
	private static BattlegroundsInstance Join()
	{
		RealmViewHUDManager hud = Player.Hud;
		TestGame.Tap(GUIManager.Instance.GetComponentInChildren<HUDRealmBuilding>().bottomLeftBGGO.transform);
		BattlegroundsWelcomeDialog welcome = Player.Panel<BattlegroundsWelcomeDialog>(RealmViewHUDManager.Panels.BattlegroundsWelcome);
		Assert.True(EngineHost.RunUntil(() => welcome.gameObject.activeInHierarchy && !hud.isTransitionInProgress, 5f));
		TestGame.Tap(welcome.transform.Find("BattleNow"));
		BattlegroundsPickRealmDialog pick = Player.Panel<BattlegroundsPickRealmDialog>(RealmViewHUDManager.Panels.BattlegroundsPickRealm);
		Assert.True(EngineHost.RunUntil(() => pick.gameObject.activeInHierarchy, 5f));
		TestGame.Tap(pick.playAsButton);
		Assert.True(EngineHost.RunUntil(() => PlayerDataManager.Instance.battlegrounds.voting.Count > 0 && !hud.isTransitionInProgress, 10f));
		return PlayerDataManager.Instance.battlegrounds;
	}

	[Fact]
	public void WorldLoadsAtBootIntoTheGamesTilesAndFactions()
	{
		using (GameBoot boot = TestGame.Start(new GameBoot())) {
			Assert.True(boot.RunToHomeRealm(90f));

			BattlegroundsInstance world = PlayerDataManager.Instance.battlegrounds;
			Assert.Equal(boot.Server.State.BattlegroundsMap, world.map.Encode()["bgMap"]);
			BattlegroundsTileInstance home = world.map.GetTileById("0,0");
			Assert.Equal((Faction.DWARVES, BattlegroundsSpecialTile.DWARF_HOME_1, WorldMapRegions.ICEMOOR), (home.owner, home.special, home.region));
			Assert.Equal(new[] { 6, 5, 6, 2 }, new[] { Faction.DWARVES, Faction.HUMANS, Faction.TEGU, Faction.ORCS }.Select(f => world.factions[f].GetStat("tiles")));
			Assert.Equal(3, world.combat.Count);
			// Voting is kept for the player's own faction only, and the player has not joined yet.
			Assert.Empty(world.voting);
		}
	}

	[Fact]
	public void JoinedPlayerChoosesADifficultyWinsForAContestedTileIsOnTheLeaderboardAndClaimsTheRewardOnceTheCombatIsDecided()
	{
		using (GameBoot boot = Player.Boot()) {
			Player.TrainKnights(5);
			BattlegroundsInstance world = Join();
			GarleVel.Player.PlayerAccount account = PlayerDataManager.Instance.GetAccount();
			Assert.Equal((PlayerDataManager.Instance.GetActiveRealm().id, Faction.HUMANS), (account.bgRealmId, account.bgFaction));
			Assert.Equal(Faction.HUMANS, Assert.Single(world.voting).Faction);

			// The dashboard's difficulty button, then Hard.
			BattlegroundsDashboard dashboard = Player.Panel<BattlegroundsDashboard>(RealmViewHUDManager.Panels.BattlegroundsDashboard);
			TestGame.Tap(dashboard.buttonGrid.transform.Find(RealmViewHUDManager.Panels.BattlegroundsSelectDifficulty + "Button"));
			BattlegroundsSelectDifficultyDialog difficulty = Player.Panel<BattlegroundsSelectDifficultyDialog>(RealmViewHUDManager.Panels.BattlegroundsSelectDifficulty);
			Assert.True(EngineHost.RunUntil(() => difficulty.gameObject.activeInHierarchy, 5f));
			TestGame.Tap(difficulty.hardBtn);
			Assert.True(EngineHost.RunUntil(() => account.bgDifficulty == BattlegroundsDifficulty.HARD, 5f));

			// The humans' contested tile is fought and won; the result counts for the faction: a win, on record for the
			// player's battle in that combat. The general rules the game reads on the way are all served: a missing one logs
			// an error.
			List<string> missingRules = new List<string>();
			Application.LogCallback onLog = (text, stack, type) => {
				if (type == LogType.Error && text.EndsWith(" not in general rules.")) {
					missingRules.Add(text);
				}
			};
			Application.logMessageReceived += onLog;
			BattlegroundsCombatData combat = world.combat.Find(c => c.GetAttacker() == Faction.HUMANS);
			BattleEndHUDPrefabItem summary = WinBattle(boot, combat);
			BattlegroundsCombatFactionData humans = world.GetCombatByTile(combat.TileInstance).FactionStandings.Find(f => f.Faction == Faction.HUMANS);
			Assert.Equal((1, 0), (humans.Wins, humans.Losses));
			// A battlegrounds summary has a second screen before Continue leaves.
			TestGame.Tap(summary.continueButton);
			Assert.True(EngineHost.RunUntil(() => summary.continueButton.isEnabled, 5f));
			Application.logMessageReceived -= onLog;
			Assert.Empty(missingRules);
			Player.ContinueHome(summary);

			// A dwarf's device joins with a dwarves' realm and wins a battle in their attack.
			OtherDevice dwarf = new OtherDevice(boot, "dwarf-device");
			string dwarfRealmId = System.Guid.NewGuid().ToString("N");
			dwarf.Call("POST", "/realm/create", new JsonObject { ["id"] = dwarfRealmId, ["faction"] = "DWARVES", ["slot"] = 2 });
			dwarf.Call("POST", "/battlegrounds/join", new JsonObject { ["realmId"] = dwarfRealmId, ["faction"] = "DWARVES" });
			string dwarvesCombat = world.combat.Find(c => c.GetAttacker() == Faction.DWARVES).ID;
			dwarf.Call("POST", "/battlegrounds/battle/end", new JsonObject { ["instance"] = dwarvesCombat, ["stars"] = 3 });

			// The event's leaders (the dashboard's event button, then the leaders tab) and the leaderboard show the player's
			// realm.
			dashboard = OpenMap();
			TestGame.Tap(dashboard.buttonGrid.transform.Find("EventButton"));
			BattlegroundsEventDialog events = Player.Panel<BattlegroundsEventDialog>(RealmViewHUDManager.Panels.BattlegroundsEventStats);
			Assert.True(EngineHost.RunUntil(() => events.gameObject.activeInHierarchy && !Player.Hud.isTransitionInProgress, 5f));
			TestGame.Tap(events.LeadersTabButton);
			Assert.True(EngineHost.RunUntil(() => events.CardGrid.GetComponentsInChildren<BattlegroundsEventLeaderboardCard>(false)
				.Any(c => c.leaderboardEntry != null && c.leaderboardEntry.realmId == account.bgRealmId && c.leaderboardEntry.score > 0), 10f));
			TestGame.Tap(dashboard.buttonGrid.transform.Find(RealmViewHUDManager.Panels.BattlegroundsLeaderboard + "Button"));
			Battlegrounds_LeaderboardDialogue leaderboard = Player.Panel<Battlegrounds_LeaderboardDialogue>(RealmViewHUDManager.Panels.BattlegroundsLeaderboard);
			System.Func<string[]> shown = () => leaderboard.CardGrid.GetComponentsInChildren<Battlegrounds_GUILeaderboardCard>(false)
				.Select(c => c.leaderboardEntry == null ? null : c.leaderboardEntry.faction + " " + c.leaderboardEntry.realmId).ToArray();
			Assert.True(EngineHost.RunUntil(() => shown().Contains("HUMANS " + account.bgRealmId), 10f));
			// The dwarves' tab shows their realm's card alone, the humans' tab the player's.
			TestGame.Tap(leaderboard.DwarfTab);
			Assert.True(EngineHost.RunUntil(() => shown().Contains("DWARVES " + dwarfRealmId), 10f));
			Assert.Equal(new[] { "DWARVES " + dwarfRealmId }, shown());
			TestGame.Tap(leaderboard.HumanTab);
			Assert.True(EngineHost.RunUntil(() => shown().Contains("HUMANS " + account.bgRealmId), 10f));
			Assert.Equal(new[] { "HUMANS " + account.bgRealmId }, shown());

			// The dashboard's overview button opens the overview with no exception; after its stats' first swap the second
			// side shows and the first is faded out.
			List<string> exceptions = new List<string>();
			Application.LogCallback onException = (text, stack, type) => {
				if (type == LogType.Exception) {
					exceptions.Add(text);
				}
			};
			Application.logMessageReceived += onException;
			TestGame.Tap(dashboard.buttonGrid.transform.Find(RealmViewHUDManager.Panels.BattlegroundsOverview + "Button"));
			BattlegroundsOverviewDialog overview = Player.Panel<BattlegroundsOverviewDialog>(RealmViewHUDManager.Panels.BattlegroundsOverview);
			Assert.True(EngineHost.RunUntil(() => overview.gameObject.activeInHierarchy && !Player.Hud.isTransitionInProgress, 5f));
			EngineHost.RunUntil(() => overview.overviewStats1stSide2.alpha == 1f && overview.overviewStats1stSide1.alpha == 0f, 8f);
			Application.logMessageReceived -= onException;
			Assert.Empty(exceptions);
			Assert.Equal((0f, 1f), (overview.overviewStats1stSide1.alpha, overview.overviewStats1stSide2.alpha));

			// Four hours on the combat is decided for the humans. The session has run out by then: the next request's failure
			// brings up the restart dialog, and the restarted game fetches the whole world.
			ServerState.ClockAheadMs = 4L * 60L * 60L * 1000L;
			GameRestartDialog restart = ErrorSystemManager.Instance.restartDialog;
			Assert.True(EngineHost.RunUntil(() => restart.gameObject.activeInHierarchy, 30f));
			TestGame.Tap(ErrorSystemManager.Instance.GetComponentInChildren<Camera>(), restart.transform.Find("OnClickButton").position);
			Player.Home(boot);
			account = PlayerDataManager.Instance.GetAccount();
			Assert.Equal(BattlegroundsSlotData.SlotStatus.COMPLETE, PlayerDataManager.Instance.battlegrounds.GetPlayerCombatDataByInstanceId(combat.ID).Status);

			// The battle's card in the inbox's rewards: its claim pays the crystals once, and its claim button is off then.
			TestGame.Tap(GUIManager.Instance.GetComponentInChildren<HUDRealmBuilding>().bottomRightInboxGO.transform);
			InboxDialog inbox = Player.Panel<InboxDialog>(RealmViewHUDManager.Panels.Inbox);
			TestGame.Tap(inbox.rewardsTabButton);
			GUIBGBattleCard card = null;
			Assert.True(EngineHost.RunUntil(() => (card = inbox.rewardsCardGrid.GetComponentInChildren<GUIBGBattleCard>()) != null, 10f));
			int crystals = account.GetCrystalBalance();
			int reward = PlayerDataManager.Instance.battlegrounds.GetPlayerCombatDataByInstanceId(combat.ID).RewardCrystals;
			Assert.True(reward > 0);
			TestGame.Tap(card.claimButton);
			Assert.True(EngineHost.RunUntil(() => account.GetCrystalBalance() == crystals + reward, 10f));
			EngineHost.RunUntil(() => false, 1f);
			Assert.False(card.claimButton.isEnabled);
			Assert.Equal(crystals + reward, account.GetCrystalBalance());
		}
	}

	// The bar's battlegrounds button, once the bar is back: the map, its dashboard shown.
	private static BattlegroundsDashboard OpenMap()
	{
		HUDRealmBuilding bar = null;
		Assert.True(EngineHost.RunUntil(() => (bar = GUIManager.Instance.GetComponentInChildren<HUDRealmBuilding>()) != null, 5f));
		TestGame.Tap(bar.bottomLeftBGGO.transform);
		BattlegroundsDashboard dashboard = Player.Panel<BattlegroundsDashboard>(RealmViewHUDManager.Panels.BattlegroundsDashboard);
		Assert.True(EngineHost.RunUntil(() => dashboard.gameObject.activeInHierarchy && !Player.Hud.isTransitionInProgress, 5f));
		return dashboard;
	}

	// A tap on the humans' contested tile opens its fight dialog with the attack button over the tile, whose boost bubble
	// shows the point multiplier of the server's rules; the attack (with boost, the bubble: the boosted fight) pays its gold
	// and the defender's realm is fought in the battle view, and won.
	private static BattleEndHUDPrefabItem WinBattle(GameBoot boot, BattlegroundsCombatData combat, bool boost = false)
	{
		TestGame.Tap(Camera.main, AxialHexGrid.Instance.GetWorldPosFromAxialHexCoord(combat.TileInstance.hexGridPos));
		BattlegroundsBattleDialog fight = Player.Panel<BattlegroundsBattleDialog>(RealmViewHUDManager.Panels.BattlegroundsBattleDialog);
		Assert.True(EngineHost.RunUntil(() => fight.gameObject.activeInHierarchy && !Player.Hud.isTransitionInProgress, 5f));
		Assert.Equal(combat.ID, fight.CombatInstance.ID);
		GUIWorldMapAttackButton attack = Player.Panel<WorldMapHUDManager>(RealmViewHUDManager.Panels.WorldMap).attackButton;
		JsonNode multiplier = boot.Server.State.BattlegroundsWorld(Player.Record(boot), "all")["rules"]["generalRules"]["battleBoostPointMultipler"];
		Assert.True(attack.bgBubbleDoubleMultiplierLabel.gameObject.activeInHierarchy);
		Assert.Equal("x" + multiplier, attack.bgBubbleDoubleMultiplierLabel.text);
		TestGame.Tap(boost ? attack.x2Bubble.transform : attack.transform);
		Player.DeployWhenTheBattleIsUp();
		Assert.Equal((BattleTrigger.BattleGrounds, combat.GetDefender()), (BattleManager.Instance.BattleTrigger, BattleManager.Instance.EnemyRealm.faction));
		BattleEndHUDPrefabItem summary = Player.VictorySummary();
		Assert.True(EngineHost.RunUntil(() => ChangeWatcher.Instance.BattleEndReportResponseReceived, 10f));
		return summary;
	}

	[Fact]
	public void TheBoostBubblesFightIsPaidInCrystalsAndItsPointsCountTheMultiplierTimesOnTheServerAsTheSummaryShows()
	{
		using (GameBoot boot = Player.Boot()) {
			Player.TrainKnights(5);
			BattlegroundsInstance world = Join();
			GarleVel.Player.PlayerAccount account = PlayerDataManager.Instance.GetAccount();
			PlayerRecord player = Player.Record(boot);
			BattlegroundsRules.BattlegroundsGeneralRules rules = BattlegroundsRules.Instance.GeneralRules;
			int crystals = account.GetCrystalBalance();

			// The bubble's fight: its crystals go on the device and the server, and the battle is won.
			BattlegroundsCombatData combat = world.combat.Find(c => c.GetAttacker() == Faction.HUMANS);
			BattleEndHUDPrefabItem summary = WinBattle(boot, combat, true);
			Assert.Equal((crystals - rules.BattleBoostCrystalCost, crystals - rules.BattleBoostCrystalCost), (account.GetCrystalBalance(), player.Currency["CRYSTAL"]));

			// The summary's second screen: an unboosted battle's points for the stars at the first rank, times the multiplier.
			// The server stores that many for the humans in the combat, for the player's battle in it and as the player's points.
			int points = BattlegroundsRules.Instance.rankDefinitions[1].PointsForStars(BattleManager.Instance.BattleStarCount);
			TestGame.Tap(summary.continueButton);
			Assert.True(EngineHost.RunUntil(() => summary.PointsLabel.text == "+" + points, 5f));
			Assert.True(summary.pointsDoublerGO.activeInHierarchy);
			Assert.Equal("x" + rules.BattleBoostPointMultiplier, summary.pointsDoublerLabel.text);
			JsonNode stored = boot.Server.State.BattlegroundsWorld(player, "all");
			int humans = (int)stored["battlegrounds"]["combatInstances"].AsArray().Single(c => (string)c["id"] == combat.ID)["factionData"]
				.AsArray().Single(f => (string)f["faction"] == "HUMANS")["points"];
			int own = (int)stored["playerData"]["battles"].AsArray().Single(b => (string)b["id"] == combat.ID)["p"];
			points *= rules.BattleBoostPointMultiplier;
			Assert.Equal((points, points, points), (humans, own, account.bgPoints));
		}
	}

	[Fact]
	public void TheSummonGatesInfoSaysWhoHoldsItAfterTheInfoOfATileThePlayersFactionHolds()
	{
		using (GameBoot boot = Player.Boot()) {
			BattlegroundsInstance world = Join();
			System.Func<BattlegroundsTileInstance, bool> plain = t => world.GetCombatByTile(t) == null && world.GetVotingByTile(t, Faction.HUMANS) == null;
			BattlegroundsTileInstance own = world.map.GetTiles(t => t.owner == Faction.HUMANS && t.special == BattlegroundsSpecialTile.NONE).First(t => plain(t));
			BattlegroundsTileInstance gate = world.map.GetTiles(t => t.IsSpecial(BattlegroundsSpecialTile.SUMMON_GATE)).First(t => plain(t));
			BattlegroundsTileDialog dialog = Player.Panel<BattlegroundsTileDialog>(RealmViewHUDManager.Panels.BattlegroundsTileDialog);

			// The info of a tile the humans hold has no win chance to tell; Cancel closes it.
			TestGame.Tap(Camera.main, AxialHexGrid.Instance.GetWorldPosFromAxialHexCoord(own.hexGridPos));
			Assert.True(EngineHost.RunUntil(() => dialog.gameObject.activeInHierarchy && !Player.Hud.isTransitionInProgress, 5f));
			Assert.False(dialog.description.gameObject.activeInHierarchy);
			TestGame.Tap(dialog.transform.Find("Cancel"));
			Assert.True(EngineHost.RunUntil(() => !dialog.gameObject.activeInHierarchy && !Player.Hud.isTransitionInProgress, 5f));

			// The summon gate's info then says who holds it.
			TestGame.Tap(Camera.main, AxialHexGrid.Instance.GetWorldPosFromAxialHexCoord(gate.hexGridPos));
			Assert.True(EngineHost.RunUntil(() => dialog.gameObject.activeInHierarchy && !Player.Hud.isTransitionInProgress, 5f));
			Assert.True(dialog.description.gameObject.activeInHierarchy);
			Assert.Equal(string.Format(Localization.Get("battlegrounds.tileDialog.resourceDesc"), LanguageManager.GetFactionString(gate.owner)), dialog.description.text);
		}
	}

	[Fact]
	public void VotesABattleEarnedGoOnATileByPlusAndVoteAndAVoteWithNoneLeftIsRefused()
	{
		using (GameBoot boot = Player.Boot()) {
			Player.TrainKnights(5);
			BattlegroundsInstance world = Join();
			GarleVel.Player.PlayerAccount account = PlayerDataManager.Instance.GetAccount();
			PlayerRecord player = Player.Record(boot);

			// A battle won for the humans earns votes.
			BattleEndHUDPrefabItem summary = WinBattle(boot, world.combat.Find(c => c.GetAttacker() == Faction.HUMANS));
			TestGame.Tap(summary.continueButton);
			Assert.True(EngineHost.RunUntil(() => summary.continueButton.isEnabled, 5f));
			Player.ContinueHome(summary);
			int votes = account.bgVotes;
			Assert.True(votes >= 2);
			Assert.Equal(votes, player.Currency["BG_VOTES"]);

			// A tap on a tile the humans vote on (not the one fought over) opens the voting dialog.
			OpenMap();
			world = PlayerDataManager.Instance.battlegrounds;
			BattlegroundsVotingData voting = Assert.Single(world.voting);
			BattlegroundsTileInstance tile = voting.VotesPerTile.Keys.Select(world.map.GetTileById).First(t => world.GetCombatByTile(t) == null);
			TestGame.Tap(Camera.main, AxialHexGrid.Instance.GetWorldPosFromAxialHexCoord(tile.hexGridPos));
			BattlegroundsVotingDialog dialog = Player.Panel<BattlegroundsVotingDialog>(RealmViewHUDManager.Panels.BattlegroundsVoting);
			Assert.True(EngineHost.RunUntil(() => dialog.gameObject.activeInHierarchy && !Player.Hud.isTransitionInProgress, 5f));

			// One vote to cast at first; + up to every vote (then + is gone), and Vote: the tile has them on the server, the
			// account none.
			Assert.Equal("1", dialog.votesToCastLabel.text);
			for (int vote = 1; vote < votes; vote++) {
				TestGame.Tap(dialog.addVoteButton);
			}
			Assert.Equal(votes.ToString(), dialog.votesToCastLabel.text);
			Assert.False(dialog.addVoteButton.gameObject.activeInHierarchy);
			TestGame.Tap(dialog.votingButton);
			System.Func<int> onTile = () => (int)boot.Server.State.BattlegroundsWorld(player, "cv")["battlegrounds"]["votingInstances"].AsArray()
				.Single(v => (string)v["id"] == voting.ID)["tiles"][tile.id];
			Assert.True(EngineHost.RunUntil(() => voting.VotesAtTile(tile) == votes, 10f));
			Assert.Equal((votes, 0, 0), (onTile(), player.Currency["BG_VOTES"], account.bgVotes));

			// With none left the dialog casts none: + stays gone and Vote is off, and a finger on it sends nothing and leaves
			// the dialog open (the map under it takes no tap).
			Assert.Equal("0", dialog.votesToCastLabel.text);
			Assert.False(dialog.addVoteButton.gameObject.activeInHierarchy);
			Assert.False(dialog.votingButton.isEnabled);
			Vector3 off = NGUITools.FindCameraForLayer(dialog.gameObject.layer).WorldToScreenPoint(dialog.votingButton.transform.position);
			EngineHost.QueueTouch(0, new Vector2(off.x, off.y));
			EngineHost.RunUntil(() => false, 1f);
			Assert.Equal((votes, 0), (onTile(), player.Currency["BG_VOTES"]));
			Assert.True(dialog.gameObject.activeInHierarchy);
			TestGame.Tap(dialog.transform.Find("Cancel"));
			Assert.True(EngineHost.RunUntil(() => !dialog.gameObject.activeInHierarchy, 5f));
		}
	}

	[Fact]
	public void TileNeighboursAreTheSixAroundItAndFewerAtTheMapsEdge()
	{
		EngineHost.Reset();
		AxialHexGrid grid = new GameObject("AxialHexGrid").AddComponent<AxialHexGrid>();
		grid.Data = new BattlegroundsInstance(new GameServerStandIn.ServerState().BattlegroundsMap);

		// Column 3, row 1 (odd columns sit half a hex higher): rows 0 and 1 of columns 2 and 4, rows 0 and 2 of its own.
		Assert.Equal(new[] { "3,-1", "4,-2", "4,-3", "3,-3", "2,-2", "2,-1" }.OrderBy(id => id),
			grid.GetTileNeighbours(grid.Data.map.GetTileById("3,-2").hexGridPos).Select(t => t.id).OrderBy(id => id));
		Assert.Equal(new[] { "1,0", "1,-1", "0,-1" }, grid.GetTileNeighbours(new AxialHexCoord(0, 0)).Select(t => t.id));
	}
}
