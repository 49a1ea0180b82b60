/*
 * Base for pooled passive message widgets that each hold one system inbox message. Create<T> takes
 * the pooled object named after the type from ObjectManager, calls Reset on its T component and
 * returns that component; it logs and returns null when either is missing. Delete gives the object
 * back to the pool.
 */
using UnityEngine;

public abstract class PassiveMessageBase : ELNERO_MonoBehaviour
{
    protected GameData.SystemInboxMessage iboxMessage;

	public PassiveMessageControllerBase mController;

	/// <summary>
	/// The server side message object to present to the end-user
	/// </summary>
    public virtual GameData.SystemInboxMessage message
    {
        get {
            return iboxMessage;
        }

        set {
            iboxMessage = value;
        }
    }

    protected static T Create<T>() where T : PassiveMessageBase
    {
        GameObject prefab = Singleton<ObjectManager>.Instance.GetObject( typeof( T ).Name );
    
        if ( prefab == null )
        {
            Debug.LogError( "Error creating " + typeof( T ).Name + ": Prefab not found in ObjectManager" );
            return null;
        }

        T script = prefab.GetComponent<T>();

        if ( script == null )
        {
            Debug.LogError( typeof( T ).Name + " script not found on prefab" );
            return null;
        }

        script.Reset();

        return script;
    }

	public virtual void Delete ( )
	{
        Singleton<ObjectManager>.Instance.ReturnObject( gameObject );
	}

	/// <summary>
	/// A click asks the owning controller to close this message, which starts the next one.
	/// </summary>
	public virtual void MessageClicked ( )
	{
        if ( mController != null )
        {
            mController.CloseActiveMesage();
        }
	}

    public virtual void Reset( )
    {
    }
}
