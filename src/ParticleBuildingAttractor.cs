/*
 * Pulls an emitter's particles toward storage buildings. On enable it collects the tile transforms
 * of the active realm's buildings that carry both the "storage" tag and buildingTag. Each frame it
 * gives every new particle index a random target and lerps its position toward that target,
 * expressed in this object's local space. The component disables itself once the emitter has no
 * particles.
 */
using UnityEngine;
using GameData;

public class ParticleBuildingAttractor : ELNERO_MonoBehaviour
{
	public ParticleSystem source;
	public string buildingTag;

	private Transform mTransform;
	private Transform[] targets;
	private ParticleSystem.Particle[] particleBuffer;
	private int[] particleTargets;
	private float startTime;

	void Start () 
	{
		mTransform = transform;
	}

	void OnEnable()
	{
		targets = null;
		particleTargets = null;
		var list = PlayerDataManager.Instance.GetActiveRealm().BuildingManager.GetMatchingBuildings(IsMatchingStorage);
		if(list != null && list.Count > 0)
		{
			targets = new Transform[list.Count];
			for (int i = 0; i < list.Count; i++) 
			{
				targets[i] = list[i].tile.transform; // really want tile position not building position
			}
		}

		startTime = Time.time;
	}

	void Update () 
	{
		if (targets == null)
			return;

		int count = source.particleCount;

		// Disabling takes effect after this frame; with zero particles the rest of the frame moves
		// nothing.
		if (count == 0)
			enabled = false;

		if (particleBuffer == null || particleBuffer.Length < count) 
		{
			particleBuffer = new ParticleSystem.Particle[count];
		}

		count = source.GetParticles(particleBuffer);

		// Targets are kept per buffer index, and only indices beyond the previous length get new
		// random targets.
		if (particleTargets == null) 
		{
			particleTargets = new int[count];
			DistributeParticles(0, count);
		} 
		else if (particleTargets.Length < count) 
		{
			int[] newIndices = new int[count];
			System.Array.Copy(particleTargets, newIndices, particleTargets.Length);
			int start = particleTargets.Length;
			int delta = count - particleTargets.Length;
			particleTargets = newIndices;
			DistributeParticles(start, delta);
		}

		for (int i = 0; i < count; i++) 
		{
			ParticleSystem.Particle particle = particleBuffer[i];

			// The lerp factor grows with the time since enable over the particle's lifetime. With
			// a lifetime of 2s, one second after enable each frame moves the particle half of its
			// remaining distance, and Lerp clamps the factor at 1.
			particle.position = Vector3.Lerp(particle.position, mTransform.InverseTransformPoint(targets[particleTargets[i]].position), (Time.time - startTime) /  particle.lifetime);
			particleBuffer[i] = particle;
		}

		source.SetParticles(particleBuffer, count);
	}

	private void DistributeParticles (int start, int count) 
	{
		for (int i = 0; i < count; i++) 
		{
			particleTargets[i + start] = Random.Range(0, targets.Length);
		}
	}

	private bool IsMatchingStorage(BuildingInstance b)
	{
		return b.template.HasTag("storage") && b.template.HasTag(buildingTag);
	}
}
