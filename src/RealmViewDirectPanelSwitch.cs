/*
 * Swaps fromPanel for toPanel with no effects, using a RealmViewHUDManager found among this
 * object's parents and cached once found. It does nothing if there is none.
 */
using UnityEngine;

public class RealmViewDirectPanelSwitch : ELNERO_MonoBehaviour 
{
	public RealmViewHUDManager.Panels fromPanel;
	public RealmViewHUDManager.Panels toPanel;
	
	RealmViewHUDManager _hudManager;
	RealmViewHUDManager HUDManager
	{
		get
		{
			if(_hudManager == null)
			{
				_hudManager = this.gameObject.GetComponentInParents<RealmViewHUDManager>();
			}
			return _hudManager;
		}
	}
	
	public void Transition()
	{
		if(HUDManager != null)
		{
			HUDManager.SwapWithNoEffects(fromPanel, toPanel);
		}
	}
}
