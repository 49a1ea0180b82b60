using System;
using System.Collections.Generic;
using System.Linq;
using GameData;
using UnityEngine;
using Xunit;

// The game's own UI and map classes as the game's code uses them: the daily bonus periods, and
// battlegrounds outlines walked hex by hex. (Chat and the guild list run from the start in SocialTests.)
public class UiTests
{
	public UiTests()
	{
		EngineHost.Reset();
	}

	[Fact]
	public void ClaimedDailyBonusOpensTheNextPeriodOnceTheServerExpiryHasPassed()
	{
		long now = ServerTime.ToServerMs(DateTime.UtcNow);
		Dictionary<string, object> bonus = new Dictionary<string, object> {
			{ "canClaim", false }, { "period", 2 }, { "lastPeriod", 2 }, { "nextPeriod", 3 }, { "missedPeriod", 1 },
			{ "numPeriods", 7 }, { "amount", 50 }, { "lastClaim", now - 90000000 }, { "expiry", now + 60000 } };
		DailyBonusManager manager = DailyBonusManager.Instance;

		manager.UpdateBonusClaimData(new BonusClaimData(bonus));
		Assert.True(manager.HasClaimed());
		bonus["expiry"] = now - 1000;
		manager.UpdateBonusClaimData(new BonusClaimData(bonus));

		Assert.False(manager.HasClaimed());
		Assert.Equal(3, manager.GetCurrentDay());
	}

	[Fact]
	public void OutlineOfTwoStackedHexesIsWalkedClockwiseFromNorth()
	{
		// 3x3 plains, humans on the middle column's top two hexes: q 1, r 0 and the hex south of it.
		BattlegroundsMapInstance map = new BattlegroundsMapInstance("0303" + "p___ph__p___" + "p___ph__p___" + "p___p___p___");
		MapBlobLabeler labeler = new MapBlobLabeler();

		labeler.LabelMap(map);
		Dictionary<int, List<HexMeshGrid.BorderHex>> edges = labeler.FindEdges();

		List<HexMeshGrid.BorderHex> outline = Assert.Single(edges).Value;
		Assert.Equal(new[] {
			HexEdge.North, HexEdge.NorthEast, HexEdge.SouthEast,
			HexEdge.NorthEast, HexEdge.SouthEast, HexEdge.South, HexEdge.SouthWest, HexEdge.NorthWest,
			HexEdge.SouthWest, HexEdge.NorthWest }, outline.Select(b => b.edge));
		Assert.Equal(new Vector2(1, 1), outline[3].hex);
	}
}
