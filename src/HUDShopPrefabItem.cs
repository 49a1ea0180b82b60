/*
 * Extends HUDPrefabItem so that Initialize preloads cards on the one GUIStoreController beneath
 * it, inactive ones included; finding no controller or several only logs an error.
 */
using UnityEngine;

public class HUDShopPrefabItem : HUDPrefabItem
{
	public override void Initialize()
	{
		base.Initialize();

		GUIStoreController[] controllers = this.gameObject.GetComponentsInChildren<GUIStoreController>(true);
		if (controllers == null || controllers.Length == 0)
		{
			Debug.LogError(this.GetType().Name +" placed on the wrong type of hierarchy");
		}
		else if (controllers.Length > 1)
		{
			Debug.LogError("Too many shop controllers!");
		}
		else
		{
			controllers [0].PreloadCards ();
		}
	}
}
