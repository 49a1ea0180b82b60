/*
 * Forwards Play and Stop to a ParticleSystem on the same object, and does nothing when there is
 * none.
 */
using UnityEngine;

public class BuildingAnimatorParticleSubordinate : BuildingAnimatorSubordinate
{
	public BuildingAnimatorParticleSubordinate()
    {
    }
	
	public override void Play()
	{
		if (GetComponent<ParticleSystem>())
		{
			GetComponent<ParticleSystem>().Play();
		}
	}
	
	public override void Stop()
	{
		if (GetComponent<ParticleSystem>())
		{
			GetComponent<ParticleSystem>().Stop();
		}
	}
}
