using UnityEngine;
using System.Collections.Generic;
using GameData;


/// <summary>
/// Displays a building from the ItemTemplate class as a sprite on a UIWidget
/// </summary>
public class UIBuildingSprite : UIWidget
{

	/// <summary>
	/// Caching our dummy buildings so that we don't have to create building instances constantly while browsing th UI
	/// </summary>
	private Dictionary<string, Building> dummyBuildings = new Dictionary<string, Building>();

	/// <summary>
	/// Pool of children to remove.
	/// </summary>
	private ELNERO_List<Transform> tempChildren = new ELNERO_List<Transform>(4);

	/// <summary>
	/// Sets the sprite of the builindg
	/// </summary>
	/// <param name="bt">BuildingTemplate to base the UIBuildingSprite on</param>
	/// <param name="level">Level of the building to instantiate</param>
	public void SetSprite(BuildingTemplate bt, int level = 1)
	{
		if (bt == null) {
			return;
		}

		if (level <= 0) {
			Debug.LogWarning("Level <= 0. Setting to 1.");
			level = 1;
		}

		Building newestBuilding = null;

		// The key combines template and level, so "farm.2" and "farm.3" are cached as separate
		// dummy buildings.
		var dummykey = string.Format ("{0}.{1}", bt.id, level);

		if (!dummyBuildings.TryGetValue (dummykey, out newestBuilding)) {

			BuildingInstance instance = new BuildingInstance (bt, level);

			newestBuilding = Singleton<GameDataLoader>.Instance.MyBuildingFactory.CreateBuilding (instance);
			// Dummies are kept inactive so they act only as icon sources and never appear in the
			// world.
			newestBuilding.gameObject.SetActive (false);
			dummyBuildings.Add (dummykey, newestBuilding);
		}

		SetSprite (newestBuilding);
	}

	/// <summary>
	/// Sets the sprite to a prebuilt Building object.
	/// </summary>
	/// <param name="b">Building to base this widget on</param>
	public void SetSprite(Building b)
	{
		// Any child whose name matches the template id is kept; every other child is destroyed.
		bool bSpriteExists = false;

		tempChildren.Clear();

		// find sprite
		for (int j = 0; j < transform.childCount; j++) {

			Transform child = transform.GetChild (j);

			// With a null building, all children are destroyed and nothing new is added.
			if (b != null && child.gameObject.name == b.Data.templateId) {
				bSpriteExists = true;
			} else {
				tempChildren.Add(child);
			}
		}

		// cleanup
		for (int i = 0; i < tempChildren.Count; i++) {
			// Destroy is deferred until the end of the frame, which is why children are collected
			// first and not removed while iterating.
			Destroy(tempChildren[i].gameObject);
		}

		tempChildren.Clear ();

		if (!bSpriteExists && b != null) {

			GameObject newBuildingSprite = ShopIconDatabase.MakeIconGroupFromBuilding(b, transform);
			if (newBuildingSprite != null) {
				newBuildingSprite.transform.localPosition = Vector3.zero;
				newBuildingSprite.transform.localRotation = Quaternion.identity;

				// scale sprites for uniform size across buildings
				var bounds = ShopIconDatabase.GetSpriteBounds(newBuildingSprite);
				// Wide icons shrink to 90% of the widget width, with the factor clamped between
				// 0.1 and 1.25. For a 200-wide icon in a 100 widget, the scale is 0.45.
				if (bounds.width > this.width * 0.9f) {
					float scale = Mathf.Clamp (0.9f * this.width / bounds.width, 0.1f, 1.25f);
					newBuildingSprite.transform.localScale *= scale;
				}
				else if (QualityManager.Level == QualityManager.QualityLevel.High && bounds.width < this.width * 0.9f) {
					// Only at high quality are small icons enlarged, by at most 25%.
					float addedScale = Mathf.Clamp (0.9f * this.width / bounds.width, 1.0f, 1.25f);
					newBuildingSprite.transform.localScale *= addedScale;
				}

				newBuildingSprite.SetActive (true);

				UISprite spriteComp = newBuildingSprite.GetComponent<UISprite>();
				if (spriteComp != null) {
					NGUITools.AdjustDepth (newBuildingSprite, this.depth);
				}
			}
		}
	}

}
