/// <summary>
/// Non-generic base of the scene singletons, so a parent can find them all with
/// GetComponentsInChildren&lt;SingletonBase&gt;() and register the inactive ones by hand
/// (inactive objects get no Awake).
/// </summary>
public abstract class SingletonBase : ELNERO_MonoBehaviour
{
	public virtual void InitSingleton()
	{
	}
}
