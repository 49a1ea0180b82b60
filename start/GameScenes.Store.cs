using UnityEngine;

namespace GameStart
{
	/// <summary>The store part of the realm scene: the shop, its sections, the inventory, the daily bonus prompt and achievements.</summary>
	public static partial class GameScenes
	{
		static partial void StoreRealmView(GameObject gameManager, RealmViewHUDManager hud)
		{
			Panel<MainShopPanel>(hud, RealmViewHUDManager.Panels.Shop, GamePrefabs.ShopPanel);
			Panel<HUDShopPrefabItem>(hud, RealmViewHUDManager.Panels.ShopSubPanel, GamePrefabs.ShopSubPanel);
			Panel<InventoryDialog>(hud, RealmViewHUDManager.Panels.Inventory, GamePrefabs.InventoryPanel);
			Panel<HUDDailyBonusPrompt>(hud, RealmViewHUDManager.Panels.DailyBonusPrompt, GamePrefabs.DailyBonusPrompt);
			Panel<AchievementHUD>(hud, RealmViewHUDManager.Panels.Achievements, GamePrefabs.AchievementsPanel);
		}
	}
}
