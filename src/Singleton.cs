using UnityEngine;

/// <summary>
/// A component of which the game uses one instance at a time. The instance registers itself in
/// Awake (or when InitSingleton is called for an inactive object) and SingletonAwake runs once
/// then. Instance is the registered object; before its Awake it is looked up among the active
/// objects of the scene; it is never created here, so it is null when the scene has none.
/// A newer instance replaces an older one (the old scene's objects are destroyed after the new
/// scene's objects wake); OnDestroy forgets the instance only if it is still the registered one.
/// T may also be a manager that is not a Singleton (Singleton&lt;QualityManager&gt;): its
/// Instance is then the active object of that type.
/// </summary>
public abstract class Singleton<T> : SingletonBase where T : MonoBehaviour
{
	private static T instance;

	public static T Instance
	{
		get
		{
			if (instance == null) {
				T found = Object.FindObjectOfType<T>();
				SingletonBase singleton = found as SingletonBase;
				if (singleton != null) {
					singleton.InitSingleton();
				}
				if (instance == null) {
					instance = found;
				}
			}
			return instance;
		}
	}

	public static bool Exists()
	{
		return instance != null;
	}

	protected override void Awake()
	{
		base.Awake();
		InitSingleton();
	}

	public override void InitSingleton()
	{
		if (instance == this) {
			return;
		}

		base.InitSingleton();
		instance = (T)(object)this;
		SingletonAwake();
	}

	protected virtual void SingletonAwake()
	{
	}

	protected virtual void OnDestroy()
	{
		if (instance == this) {
			instance = null;
		}
	}
}
