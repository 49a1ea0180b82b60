/*
 * Shows the label's deploy prompt while the selected warband is not yet deployed, and hides the
 * label once it is. The text is cleared whenever the FUX manager disallows the prompt or the
 * battle is not in Prestart or Started. Start caches the prompt text from the label, or from its
 * localization key if one is present, so it can be restored after clearing.
 */
using UnityEngine;
using GarleVel.Battle;

[RequireComponent(typeof(ELNERO_UILabel))]
public class GUIWarbandPrompt : ELNERO_MonoBehaviour
{
	ELNERO_UILabel label;
	string text;
	
	// Use this for initialization
	void Start()
	{
		label = GetComponent<ELNERO_UILabel>();
		text = label.text;
		
		var loc = GetComponent<UILocalize>();
		if(loc)
		{
			// The localized text replaces the label's current text when a UILocalize is present.
			text = Localization.Get(loc.key);
		}	
	}
	
	public void showText()
	{
		if(!(label == null))
			label.enabled = true;
	}
	
	public void hideText()
	{
		if(!(label == null))
			label.enabled = false;
	}
	
	void Update()
	{
		if (Singleton<FUXManager>.Exists())
		{
			if (!Singleton<FUXManager>.Instance.FUX_ShowBattleDeployPrompt)
			{
				// The check avoids assigning the label again every frame.
				if (label.text != string.Empty)
					label.text = string.Empty; // Clear the text
				
				return ;
			}
		}
			
		if (Singleton<GUIBattleState>.Instance.GetState() != GUIBattleState.BattleState.Prestart &&
			Singleton<GUIBattleState>.Instance.GetState() != GUIBattleState.BattleState.Started)
		{
			if (label.text != string.Empty)
				label.text = string.Empty; // Clear the text
			
			return ;
		}
		
		// The prompt is left untouched unless the battle attack controller is the active input
		// state.
		if( Singleton<InputManager>.Instance == null || Singleton<InputManager>.Instance.CurrentStateController == null || !( Singleton<InputManager>.Instance.CurrentStateController is BattleAttackInputStateController) )
			return;
		
		var sc = (BattleAttackInputStateController) Singleton<InputManager>.Instance.CurrentStateController;
		Warband selectedWarband = sc.SelectedWarband;
		// With no warband selected, the label keeps whatever state it was last given.
		if(selectedWarband != null)
		{
			if(selectedWarband.IsDeployed())
			{
				hideText();
			}	
			else if(!selectedWarband.IsDeployed())
			{
				label.text = text;
				showText();
			}
		}
	}
}
