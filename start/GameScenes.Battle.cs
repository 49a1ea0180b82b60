using UnityEngine;

namespace GameStart
{
	/// <summary>The battle part of the game's scenes: BattleView.</summary>
	public static partial class GameScenes
	{
		static partial void BattleScenes()
		{
			EngineHost.RegisterScene("BattleView", BuildBattleView);
		}

		// A PvP, battlegrounds or quest battle: the attacked realm on the tile map, the battle and its HUD state.
		private static void BuildBattleView()
		{
			GameObject root = TileMapScene<BattleAttackInputStateController>();
			root.SetActive(true);

			Single<BattleManager>("BattleManager");
			GameObject battleState = Inactive("GUIBattleState");
			battleState.AddComponent<BattleViewHUDManager>();
			battleState.AddComponent<GUIBattleState>();
			// The battle bar: the warband cards in a scroll view, then the spell cards.
			GameObject warbands = Child(Child(battleState, "WarbandScrollView").AddComponent<UIScrollView>().gameObject, "WarbandBattlebar");
			warbands.AddComponent<UIGrid>();
			warbands.AddComponent<UIAnchor>();
			GUIWarbandBattlebar warbandBar = GamePrefabs.Wire(warbands.AddComponent<GUIWarbandBattlebar>(), 1);
			warbandBar.contentsBar.Tweener = warbandBar.contentsBar.gameObject.AddComponent<TweenScale>();
			GameObject spells = Child(battleState, "SpellBattlebar");
			spells.AddComponent<UIGrid>();
			spells.AddComponent<GUISpellBattlebar>();
			battleState.SetActive(true);
			Single<HUDManager>("HUDManager").Reticles.AddRange(System.Enum.GetNames(typeof(HUDManager.ReticleType)));
			Single<BattleViewController>("BattleViewController");
		}
	}
}
