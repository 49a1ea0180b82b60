/*
 * Sets the enabled flag of every listed Behaviour to the Enable value on click.
 */
using UnityEngine;

public class ButtonEnableComponent : ELNERO_MonoBehaviour 
{
	public Behaviour[] ComponentsToEnable;
	public bool Enable = true;

	public void OnClick()
	{
		for (int i = 0; i < ComponentsToEnable.Length; i++)
		{
			ComponentsToEnable[i].enabled = this.Enable;
		}
	}
}
