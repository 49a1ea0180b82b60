/// <summary>
/// This is a general class meant to trigger actions within the BattleView nicely decoupled
/// </summary>
using UnityEngine;

public class BattleViewHUDTrigger : ELNERO_MonoBehaviour 
{
    public BattleViewHUDManager.Panels targetPanel;	//What Panel do you want to target?
    public BattleViewHUDManager.PanelActions panelAction;	//What action do you want to perform?
    
    private BattleViewHUDManager hudManager;

    ///<summary>
    ///Called to set up references before the first frame
    ///</summary>
    protected override void Awake()
    {
        //ALWAYS call base.Awake() first
        base.Awake();
        //Optimize of peformance by doing a one-time search for the manager
        hudManager = gameObject.GetComponentInParents<BattleViewHUDManager>();
    }

    /// <summary>
    /// Should be called when any UI element is touched in the scene
    /// </summary>
    public void OnClick()
	{
        // The parent search is repeated here in case Awake ran before this object was parented
        // under the manager. With no manager, the click does nothing.
        if(hudManager == null)
            hudManager = gameObject.GetComponentInParents<BattleViewHUDManager>();

		//Call Transition
		if(hudManager != null)
			hudManager.Transition(targetPanel, panelAction);
	}
}
