using UnityEngine;

/// <summary>
/// Makes UI icons of buildings: a copy of a building's 2D Toolkit sprites as NGUI widgets that
/// draw the same sprite definitions (UIProxySprite), laid out as the sprites sit on the building.
/// </summary>
public static class ShopIconDatabase
{
	/// <summary>
	/// Builds the icon under parent and returns its root, named after the building's template id;
	/// the root holds the main sprite and the other sprites are its children, one UI pixel per
	/// texel, drawn in the building's sorting order. Returns null when the building has no main
	/// sprite.
	/// </summary>
	public static GameObject MakeIconGroupFromBuilding(Building building, Transform parent, bool includeChildSprites = true, bool includeInactiveSprites = false)
	{
		if (building == null || building.MySprite == null) {
			return null;
		}

		tk2dBaseSprite mainSprite = building.MySprite.GetComponent<tk2dBaseSprite>();
		if (mainSprite == null || mainSprite.Collection == null) {
			return null;
		}

		Vector2 texelSize = mainSprite.CurrentSprite.texelSize;
		if (texelSize.x <= 0f || texelSize.y <= 0f) {
			// A definition without texel size (an unloaded collection) is drawn one pixel per unit.
			texelSize = Vector2.one;
		}

		GameObject root = new GameObject(building.Data.templateId);
		root.layer = parent.gameObject.layer;
		root.transform.parent = parent;
		root.transform.LocalPRSReset();
		AddProxySprite(root, mainSprite, texelSize, 0);

		if (includeChildSprites) {
			Vector3 mainCentre = mainSprite.transform.position + mainSprite.GetBounds().center;
			tk2dBaseSprite[] sprites = building.GetComponentsInChildren<tk2dBaseSprite>(true);
			for (int i = 0; i < sprites.Length; i++) {
				tk2dBaseSprite sprite = sprites[i];
				if (sprite == mainSprite || sprite.Collection == null || (!includeInactiveSprites && !sprite.gameObject.activeSelf)) {
					continue;
				}

				GameObject child = new GameObject(sprite.name);
				child.layer = root.layer;
				child.transform.parent = root.transform;
				child.transform.LocalPRSReset();
				Vector3 offset = sprite.transform.position + sprite.GetBounds().center - mainCentre;
				child.transform.localPosition = new Vector3(offset.x / texelSize.x, offset.y / texelSize.y, 0f);
				AddProxySprite(child, sprite, texelSize, sprite.SortingOrder - mainSprite.SortingOrder);
			}
		}

		return root;
	}

	/// <summary>
	/// The rectangle covered by the widgets of an icon, in the icon root's local units.
	/// </summary>
	public static Rect GetSpriteBounds(GameObject icon)
	{
		UIWidget[] widgets = icon.GetComponentsInChildren<UIWidget>(true);
		if (widgets.Length == 0) {
			return new Rect(0f, 0f, 0f, 0f);
		}

		float xMin = float.MaxValue;
		float yMin = float.MaxValue;
		float xMax = float.MinValue;
		float yMax = float.MinValue;
		for (int i = 0; i < widgets.Length; i++) {
			Vector3 centre = icon.transform.InverseTransformPoint(widgets[i].transform.position);
			xMin = Mathf.Min(xMin, centre.x - widgets[i].width * 0.5f);
			xMax = Mathf.Max(xMax, centre.x + widgets[i].width * 0.5f);
			yMin = Mathf.Min(yMin, centre.y - widgets[i].height * 0.5f);
			yMax = Mathf.Max(yMax, centre.y + widgets[i].height * 0.5f);
		}
		return new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
	}

	private static void AddProxySprite(GameObject go, tk2dBaseSprite source, Vector2 texelSize, int depth)
	{
		UIProxySprite proxy = go.AddComponent<UIProxySprite>();
		proxy.tk2dSpriteCollection = source.Collection;
		proxy.tk2dSpriteId = source.spriteId;
		proxy.color = source.color;
		proxy.depth = depth;

		Bounds bounds = source.GetBounds();
		proxy.width = Mathf.Max(1, Mathf.RoundToInt(bounds.size.x / texelSize.x));
		proxy.height = Mathf.Max(1, Mathf.RoundToInt(bounds.size.y / texelSize.y));
	}
}
