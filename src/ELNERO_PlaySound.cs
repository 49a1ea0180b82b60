using UnityEngine;

/// <summary>
/// ELNERO play sound component
/// 
/// ALERT: This is the official component for playing MasterAudio sounds.
/// You can Drag and Drop the prefab in as many places as you need. Do NOT
/// edit the prefab's MasterAudio properties unless you edit all instances
/// at once through Unity's cut and paste buffer. If you need to edit it, you 
/// can use a single copy "ELNERO Play Sound" object in your scene and not the 
/// original prefab since the component doesn't require any data to play 
/// dependencies.
/// </summary>

[AddComponentMenu("GarleVel/Audio/ELNERO Play Sound")]
public class ELNERO_PlaySound : ELNERO_MonoBehaviour
{
	/// <summary>
	/// Sound group to play
	/// </summary>
	public string soundGroup;

	/// <summary>
	/// Play this sound on Start()
	/// </summary>
	public bool playOnStart;

	/// <summary>
	/// Play this sound on this gameobject OnEnable
	/// </summary>
	public bool playOnEnable;

	/// <summary>
	/// Play when this object enters the scene from the pool
	/// </summary>
	public bool playOnEnterSceneFromPool;

	void Start()
	{
		// Nothing plays unless the flag is set and a group name is given.
		if (playOnStart && !string.IsNullOrEmpty(soundGroup))
		{
			SoundManager.PlaySoundAndForget(soundGroup);
		}
	}

	void OnEnable()
	{
		if (playOnEnable && !string.IsNullOrEmpty(soundGroup))
		{
			SoundManager.PlaySoundAndForget(soundGroup);
		}
	}
	
	/// <summary>
	/// Runs only when a pooling system sends this message; Unity itself never calls it.
	/// </summary>
	void OnEnterSceneFromPool()
	{
		if (playOnEnterSceneFromPool && !string.IsNullOrEmpty(soundGroup))
		{
			SoundManager.PlaySoundAndForget(soundGroup);
		}
	}
}
