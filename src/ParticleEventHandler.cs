/*
 * ClearParticles empties the sibling ParticleSystem cached at Start, doing nothing when none
 * exists.
 */
using UnityEngine;

public class ParticleEventHandler : MonoBehaviour
{
	private ParticleSystem m_particleSystem;

	void Start()
	{
		m_particleSystem = GetComponent<ParticleSystem>();
	}

	public void ClearParticles()
	{
		if (m_particleSystem != null)
		{
			m_particleSystem.Clear();
		}
	}
}
