using UnityEngine;

// Overrider of HUDPrefabItem to load an assetBundle prefab. On show, it instantiates the prefab.
public class HUDAssetBundlePrefabItem : HUDPrefabItem {
	public string 		prefabName;

	private GameObject	panel;

	/// <summary>
	/// The bundle loads once; a later Show without a hide instantiates another copy from the stored
	/// panel.
	/// </summary>
	public override void Show() {
		if (panel == null) {
			AssetManager.Instance.GetBundledPrefabAsync(prefabName, BundleLoaded);
		}
		else {
			BundleLoaded(panel, null);
		}
	}

	private void BundleLoaded(GameObject prefab, object args) {
		panel = (GameObject) GameObject.Instantiate(prefab);
		panel.transform.parent = this.transform;
		panel.transform.LocalPRSReset();
		
		base.Show();
	}

	public override void OnHideFinished() {
		base.OnHideFinished();
		// The panel is handed back to the pool and cleared, so the next Show loads it again.
		Singleton<ObjectManager>.Instance.ReturnObject(panel);
		panel = null;
	}
}
