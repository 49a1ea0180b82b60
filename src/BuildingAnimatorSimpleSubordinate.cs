/*
 * Play and Stop do nothing, so only BuildingAnimator's SetActive calls show or hide it.
 */
using UnityEngine;

public class BuildingAnimatorSimpleSubordinate : BuildingAnimatorSubordinate
{
	public BuildingAnimatorSimpleSubordinate()
    {
    }
	
	public override void Play ()
	{
	}

	public override void Stop ()
	{
	}
}
