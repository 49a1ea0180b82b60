using System;
using System.IO;
using System.Linq;
using System.Reflection;
using GameData;
using GameStart;
using UnityEngine;
using Xunit;

// Battlegrounds after a boot against the game-server stand-in: the world loads into the game's battlegrounds data,
// the player joins with the active realm, votes on a tile and asks for a combat on a contested tile — each through
// the dialog the world map opens for it.
public class BattlegroundsTests : IDisposable
{
	private GameBoot boot;
	private RealmViewHUDManager hud;

	public void Dispose()
	{
		if (boot != null) {
			boot.Dispose();
		}
	}

	private void Boot()
	{
		boot = TestGame.Start(new GameBoot());
		Assert.True(boot.RunToHomeRealm(90f));
	}

	// The panel's inspector references as its prefab holds them: an object of its own for each empty widget field.
	private static T Wire<T>(T component, int depth = 3) where T : Component
	{
		foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) {
			Type type = field.FieldType;
			bool wired = type == typeof(GameObject) || (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract);
			if (!wired || depth == 0 || (UnityEngine.Object)field.GetValue(component) != null) {
				continue;
			}
			GameObject child = new GameObject(field.Name);
			child.transform.parent = component.transform;
			field.SetValue(component, type == typeof(GameObject) ? child : type == typeof(Transform) ? child.transform : Wire(child.AddComponent(type), depth - 1));
		}
		return component;
	}

	// The world map's HUD under GameManager with the battlegrounds panels.
	private void BuildWorldMapHud()
	{
		RealmViewHUDManager.Panels[] panels = {
			RealmViewHUDManager.Panels.WorldMap, RealmViewHUDManager.Panels.BattlegroundsPickRealm,
			RealmViewHUDManager.Panels.BattlegroundsVoting, RealmViewHUDManager.Panels.BattlegroundsBattleDialog
		};
		Type[] types = { typeof(WorldMapHUDManager), typeof(BattlegroundsPickRealmDialog), typeof(BattlegroundsVotingDialog), typeof(BattlegroundsBattleDialog) };
		GameObject root = new GameObject("HUD");
		root.SetActive(false);
		root.transform.parent = GameManager.Instance.transform;
		hud = root.AddComponent<RealmViewHUDManager>();
		for (int i = 0; i < panels.Length; i++) {
			GameObject prefab = new GameObject(types[i].Name);
			prefab.SetActive(false);
			hud.panelSetup.Add(new RealmViewHUDManager.PanelObject(panels[i], i));
			HUDPrefabItem panel = (HUDPrefabItem)Wire(prefab.AddComponent(types[i]));
			panel.activateOnShow = true;
			hud.childPrefabs.Add(panel);
		}
		root.SetActive(true);
		// The map is up: its grid (built by the start, with the quest map behind it) shows the battlegrounds data.
		hud.GetPanel(RealmViewHUDManager.Panels.WorldMap).gameObject.SetActive(true);
	}

	// Play As on the pick-realm dialog: the active realm joins for its faction, then the map's data is fetched again.
	private BattlegroundsInstance Join()
	{
		BuildWorldMapHud();
		hud.TransitionImmediately(RealmViewHUDManager.Panels.BattlegroundsPickRealm, RealmViewHUDManager.PanelActions.Show);
		((BattlegroundsPickRealmDialog)hud.GetPanel(RealmViewHUDManager.Panels.BattlegroundsPickRealm)).PlayAsClicked();
		Assert.True(EngineHost.RunUntil(() => PlayerDataManager.Instance.battlegrounds.voting.Count > 0, 10));
		Singleton<AxialHexGrid>.Instance.Data = PlayerDataManager.Instance.battlegrounds;
		return PlayerDataManager.Instance.battlegrounds;
	}

	[Fact]
	public void WorldLoadsAtBootIntoTheGamesTilesAndFactions()
	{
		Boot();

		BattlegroundsInstance world = PlayerDataManager.Instance.battlegrounds;
		Assert.Equal(boot.Server.State.BattlegroundsMap, world.map.Encode()["bgMap"]);
		BattlegroundsTileInstance home = world.map.GetTileById("0,0");
		Assert.Equal((Faction.DWARVES, BattlegroundsSpecialTile.DWARF_HOME_1, WorldMapRegions.ICEMOOR), (home.owner, home.special, home.region));
		Assert.Equal(new[] { 6, 5, 6, 2 }, new[] { Faction.DWARVES, Faction.HUMANS, Faction.TEGU, Faction.ORCS }.Select(f => world.factions[f].GetStat("tiles")));
		Assert.Equal(3, world.combat.Count);
		// Voting is kept for the player's own faction only, and the player has not joined yet.
		Assert.Empty(world.voting);
	}

	[Fact]
	public void PlayAsJoinsWithTheActiveRealmAndBringsTheFactionsVoting()
	{
		Boot();

		BattlegroundsInstance world = Join();

		GarleVel.Player.PlayerAccount account = PlayerDataManager.Instance.GetAccount();
		Assert.Equal(PlayerDataManager.Instance.GetActiveRealm().id, account.bgRealmId);
		Assert.Equal(Faction.HUMANS, account.bgFaction);
		Assert.Equal(Faction.HUMANS, Assert.Single(world.voting).Faction);
	}

	[Fact]
	public void VoteCastsTheChosenVotesOnATileOfTheFactionsVoting()
	{
		Boot();
		BattlegroundsInstance world = Join();
		BattlegroundsVotingData voting = world.voting[0];
		BattlegroundsTileInstance tile = world.map.GetTileById(voting.VotesPerTile.Keys.First());
		BattlegroundsVotingDialog dialog = (BattlegroundsVotingDialog)hud.GetPanel(RealmViewHUDManager.Panels.BattlegroundsVoting);
		// Votes come from battlegrounds battles: the battle end's voteBalance goes onto the account.
		GarleVel.Player.PlayerAccount account = PlayerDataManager.Instance.GetAccount();
		account.bgVotes = boot.Server.State.AwardBattlegroundsVotes(account.id, 3);

		dialog.SetData(tile, world.GetVotingByTile(tile, Faction.HUMANS));
		hud.TransitionImmediately(RealmViewHUDManager.Panels.BattlegroundsVoting, RealmViewHUDManager.PanelActions.Show);
		dialog.AddVoteClicked();
		dialog.VoteClicked();
		Assert.True(EngineHost.RunUntil(() => voting.VotesAtTile(tile) == 2, 10));
		dialog.CancelClicked();

		Assert.Equal(1, account.bgVotes);
	}

	[Fact]
	public void FightOnAContestedTileGetsTheDefendersRealmAndGoesToBattle()
	{
		Boot();
		BattlegroundsInstance world = Join();
		BattlegroundsCombatData combat = world.combat.Find(c => c.InvolvesFaction(Faction.HUMANS) && c.GetAttacker() == Faction.HUMANS);
		BattlegroundsBattleDialog dialog = (BattlegroundsBattleDialog)hud.GetPanel(RealmViewHUDManager.Panels.BattlegroundsBattleDialog);
		// A knight trained in the barracks to fight with.
		GarleVel.Realm.Realm realm = PlayerDataManager.Instance.GetActiveRealm();
		UnitInstance knight = new UnitInstance(ResourceManager.Instance.TemplateDatabase.LookupUnit("hum_knight"), 1);
		knight.location = realm.BuildingManager.GetBuildingsWithTag("barracks")[0].id;
		realm.UnitManager.AddUnit(knight);
		ResourceController resources = Singleton<BaseBuildingManager>.Instance.resources;
		int gold = resources.GetAvailableResource(ResourceCurrency.GOLD);

		dialog.SetData(world.GetCombatByTile(combat.TileInstance), combat.TileInstance);
		dialog.FightClicked();

		Assert.True(EngineHost.RunUntil(() => SceneManager.Instance.TargetBattleRealm != null, 10));
		Assert.Equal(BattleTrigger.BattleGrounds, SceneManager.Instance.BattleTrigger);
		Assert.Same(combat, SceneManager.Instance.BattlegroundsCombat);
		Assert.Equal(combat.GetDefender(), SceneManager.Instance.TargetBattleRealm.faction);
		Assert.True(resources.GetAvailableResource(ResourceCurrency.GOLD) < gold);
	}

	[Fact]
	public void VoteTheServerRefusesLeavesTheTileAndTheBalanceAsTheyWere()
	{
		Boot();
		BattlegroundsInstance world = Join();
		BattlegroundsVotingData voting = world.voting[0];
		BattlegroundsTileInstance tile = world.map.GetTileById(voting.VotesPerTile.Keys.First());
		BattlegroundsVotingDialog dialog = (BattlegroundsVotingDialog)hud.GetPanel(RealmViewHUDManager.Panels.BattlegroundsVoting);
		// The account counts votes the server never gave (no battle earned any).
		PlayerDataManager.Instance.GetAccount().bgVotes = 2;
		bool refused = false;
		Application.LogCallback watch = (message, trace, type) => refused |= message.StartsWith("Voting failed");
		Application.logMessageReceived += watch;

		dialog.SetData(tile, voting);
		hud.TransitionImmediately(RealmViewHUDManager.Panels.BattlegroundsVoting, RealmViewHUDManager.PanelActions.Show);
		dialog.VoteClicked();
		Assert.True(EngineHost.RunUntil(() => refused, 10));
		Application.logMessageReceived -= watch;
		dialog.CancelClicked();

		Assert.Equal(0, voting.VotesAtTile(tile));
		Assert.Equal(2, PlayerDataManager.Instance.GetAccount().bgVotes);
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
