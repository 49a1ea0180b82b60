/*
 * Adds a portrait sprite, set by name before delegating to the inherited one-button-with-cancel
 * Init.
 */
using UnityEngine;

public class PortraitPopupDialogBox : PopUpDialogBox
{
	public UISprite portrait;
	
	public void Init (string title, string body, string buttonText, ButtonClicked buttonHandler, ButtonClicked cancelHandler, OnScalingFinished fadeFinishedHandler, string portraitSprite, bool doLocalization = true)
	{
		portrait.spriteName = portraitSprite;
		
		Init(title, body, buttonText, buttonHandler, cancelHandler, fadeFinishedHandler, doLocalization);
	}
}
