/*
 * Records the description label's height at Awake so ResetHeight can restore it after content
 * changes it. OnDeactivated is an empty hook for subclasses.
 */
using GameData;
using UnityEngine;

public class DescriptionBox : ELNERO_MonoBehaviour
{
	public ELNERO_UILabel description;

	private int originalHeight;

	protected override void Awake()
	{
		base.Awake();
		originalHeight = description.height;
	}

	public void ResetHeight()
	{
		description.height = originalHeight;
	}

	public virtual void OnDeactivated()
	{
	}
}
