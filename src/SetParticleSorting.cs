/*
 * Sets the particle renderer's sorting order when enabled. For MAIN_SPRITES, AIR_PARTICLES and
 * GROUND_PARTICLES it registers with a TileItem from GetComponentInParents, or computes a
 * position-based order itself if there is none; any other ordering uses its enum value plus
 * sortOffset. OnDisable deregisters only after a successful registration.
 */
using UnityEngine;

public class SetParticleSorting : ELNERO_MonoBehaviour
{
	public GameData.DrawOrderings sortingOrder = GameData.DrawOrderings.MAIN_SPRITES;
	public int sortOffset;
	bool registered;

	void OnEnable()
	{
		if (sortingOrder == GameData.DrawOrderings.MAIN_SPRITES ||
			sortingOrder == GameData.DrawOrderings.AIR_PARTICLES ||
			sortingOrder == GameData.DrawOrderings.GROUND_PARTICLES)
		{
			TileItem item = gameObject.GetComponentInParents<TileItem>();
			if (item)
			{
				item.RegisterSortedParticles(this);
				registered = true;
			}
			else
			{
				UpdateDrawOrder(sortingOrder, sortOffset);
			}
		}
		else
		{
			GetComponent<ParticleSystem>().GetComponent<Renderer>().sortingOrder = (int)sortingOrder + sortOffset;
		}
	}

	void OnDisable()
	{
		if (registered)
		{
			TileItem item = gameObject.GetComponentInParents<TileItem>();
			// If no TileItem is found here, registered stays true and a later disable looks again.
			if (item)
			{
				item.DeregisterSortedParticles(this);
				registered = false;
			}
		}
	}

	public void UpdateDrawOrder(GameData.DrawOrderings order, int offset, bool selected = false)
	{
		var ping = GetComponent<ParticleSystem>();
		var ren = ping.GetComponent<Renderer>();
		ren.sortingOrder = TileItem.CalculateDrawOrder(gameObject.transform.position, order, selected, false, false) + offset;
	}

	[ContextMenu("Re-sort")]
	void ReSort()
	{
		UpdateDrawOrder(sortingOrder, sortOffset);
	}

	[ContextMenu("Print")]
	void printOrder()
	{
		Debug.Log(GetComponent<ParticleSystem>().GetComponent<Renderer>().sortingOrder);
	}
}
