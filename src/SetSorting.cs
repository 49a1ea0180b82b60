/*
 * MAIN_SPRITES sprites get a position-based sorting order recomputed every frame; any other
 * ordering gets its enum value plus sortOffset once on each enable.
 */
using UnityEngine;

[RequireComponent(typeof(ELNERO_Sprite))]
public class SetSorting : ELNERO_MonoBehaviour
{
	// e.g. MAIN, and other values
	public GameData.DrawOrderings sortingOrder = GameData.DrawOrderings.MAIN_SPRITES;

	// Offset within sorting order
	public int sortOffset;

	ELNERO_Sprite sprite;

	void OnEnable()
	{
		if (sprite == null)
		{
			sprite = GetComponent<ELNERO_Sprite> ();
		}
		
		// Skips the write when the order already matches, e.g. value 300 with offset 2 already at
		// 302.
		if (sortingOrder != GameData.DrawOrderings.MAIN_SPRITES &&
		    sprite.SortingOrder != (int)sortingOrder + sortOffset)
		{
			sprite.SortingOrder = (int)sortingOrder + sortOffset;
		}
	}

	void Update()
	{
		if (sortingOrder == GameData.DrawOrderings.MAIN_SPRITES)
		{
			UpdateDrawOrder();
		}
	}

	void UpdateDrawOrder()
	{
		if (sprite == null)
		{
			sprite = GetComponent<ELNERO_Sprite> ();
		}

		if (sprite != null)
		{
			sprite.SortingOrder = TileItem.CalculateDrawOrder(transform.position, sortingOrder, false, false, false) + sortOffset;
		}
	}
}
