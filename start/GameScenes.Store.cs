using System.Collections.Generic;
using UnityEngine;

namespace GameStart
{
	/// <summary>The store part of the realm scene: the shop, its sections, the inventory, the daily bonus prompt and achievements.</summary>
	public static partial class GameScenes
	{
		// The realm HUD's store panels, from the prefabs GamePrefabs.Store fills once.
		static partial void StoreRealmView(GameObject gameManager, RealmViewHUDManager hud)
		{
			foreach (KeyValuePair<RealmViewHUDManager.Panels, HUDPrefabItem> panel in GamePrefabs.StorePanels) {
				hud.panelSetup.Add(new RealmViewHUDManager.PanelObject(panel.Key, hud.childPrefabs.Count));
				hud.childPrefabs.Add(panel.Value);
			}
		}
	}
}
