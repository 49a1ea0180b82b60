/*
 * Picks which prefab the base asset-bundle item shows from the current realm's faction. HUMANS and
 * TEGU get their own names, and every other faction falls back to DwarfPrefabName; the name is
 * stored in prefabName before base.Show is called.
 */
using UnityEngine;

public class HUDFactionAssetBundleItem : HUDAssetBundlePrefabItem {

    public string DwarfPrefabName;
    public string HumanPrefabName;
    public string TeguPrefabName;

    public override void Show() {
        switch (Singleton<GameManager>.Instance.CurrentRealm.faction) {
            case GameData.Faction.HUMANS: {
                prefabName = HumanPrefabName;
                break;
            }
            case GameData.Faction.TEGU:{
                prefabName = TeguPrefabName;
                break;
            }
            default: {
                prefabName = DwarfPrefabName;
                break;
            }
        }
        base.Show();
    }
}
