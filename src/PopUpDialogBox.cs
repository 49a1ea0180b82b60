/*
 * Reusable modal popup that an Init overload fills with a title, a body and one button layout: a
 * single text button, a single resource-priced button, or two styled buttons. Each Init localizes
 * its strings unless told not to, hides every button group before showing the one it needs, stores
 * the click handlers and fade callback, and then calls OnShow. UI clicks arrive at Button1Clicked,
 * Button2Clicked or CancelClicked, which pass a shared event-args instance to whatever handler the
 * latest Init stored.
 */
using UnityEngine;
using System;
using GarleVel.Utils;

public class PopUpDialogBox : HUDPrefabItem, IClosable
{
	public ELNERO_UILabel titleLabel;
	public ELNERO_UILabel bodyLabel;
	public ELNERO_UIButton cancelButton;

	public GameObject buttonGroup1;
	public ELNERO_UILabel buttonGroup1Button1Label;

	public GameObject buttonGroup2;
	public ELNERO_UIButton buttonGroup2Button1;
	public ELNERO_UILabel buttonGroup2Button1Label;
	public ELNERO_UIButton buttonGroup2Button2;
	public ELNERO_UILabel buttonGroup2Button2Label;

	public GameObject buttonGroup3;
	public ELNERO_UILabel buttonGroup3Button1Label;
	public GUIResourceSprite buttonGroup3ResourceSprite;

	/// <summary>
	/// Every Init replaces these, setting the ones it has no use for to null, so a reused box never
	/// fires a handler from an earlier showing.
	/// </summary>
	private ButtonClicked button1OnClick;
	private ButtonClicked button2OnClick;
	private ButtonClicked cancelOnClick;
	private OnScalingFinished onFadeFinished;

	public string titleText { get { return titleLabel.text; } }
	public string bodyText { get { return bodyLabel.text; } }
	public override ChatUIController Chat { get { return null; } }

	/// <summary>
	/// Runs the stored fade callback, if any, before the base deactivation and OnHide.
	/// </summary>
	public override void OnDeactivated ()
	{
		if(onFadeFinished != null) { onFadeFinished(); }
		base.OnDeactivated ();
		this.OnHide ();
	}

	/// <summary>
	/// Each click method does nothing when the latest Init left its handler null.
	/// </summary>
	public void Button1Clicked ()
	{
		if(button1OnClick != null) 
		{ button1OnClick(this, PopUpDialogEventArgs.Button1);}
	}
	
	public void Button2Clicked ()
	{
		if(button2OnClick != null) 
		{ button2OnClick(this, PopUpDialogEventArgs.Button2);}
	}

	public void CancelClicked ()
	{
		if(cancelOnClick != null) 
		{cancelOnClick(this, PopUpDialogEventArgs.Cancel);}
	}

	public enum Button
	{
		Undefined,
		Button1,
		Button2,
		Cancel
	}

	/// <summary>
	/// The private constructor limits instances to the three static ones below, so every click of
	/// one kind passes the same object; Undefined is used by none of them.
	/// </summary>
	public class PopUpDialogEventArgs : EventArgs
	{
		public Button buttonPressed;
		
		private PopUpDialogEventArgs(Button button){
			buttonPressed = button;
		}

		public static readonly PopUpDialogEventArgs Button1 = new PopUpDialogEventArgs(Button.Button1);
		public static readonly PopUpDialogEventArgs Button2 = new PopUpDialogEventArgs(Button.Button2);
		public static readonly PopUpDialogEventArgs Cancel = new PopUpDialogEventArgs(Button.Cancel);
	}

	public delegate void ButtonClicked(object sender, PopUpDialogEventArgs e);

	private void HideAllButtons()
	{
		NGUITools.SetActive(buttonGroup1, false);
		NGUITools.SetActive(buttonGroup2, false);
		NGUITools.SetActive(buttonGroup3, false);
	}
	
	/// <summary>
	/// Single-button form. The group is shown only with both a handler and non-empty text, so
	/// Init(t, b, null, h, f) or Init(t, b, "ok", null, f) leaves every button hidden. Null button
	/// text is localized as an empty key.
	/// </summary>
	public void Init (string title, string body, string buttonText, ButtonClicked buttonHandler, OnScalingFinished fadeFinishedHandler, bool doLocalization = true)
	{
		if(doLocalization) 
		{
			if (titleLabel != null) { titleLabel.text = Localization.Get(title); }
			if (bodyLabel != null)	{ bodyLabel.text = Localization.Get(body); }
			if (buttonGroup1Button1Label != null) { buttonGroup1Button1Label.text = Localization.Get(buttonText ?? string.Empty); }
		}
		else
		{
			if (titleLabel != null) { titleLabel.text = title; }
			if (bodyLabel != null)	{ bodyLabel.text = body; }
			if (buttonGroup1Button1Label != null) { buttonGroup1Button1Label.text = buttonText; }
		}
		
		HideAllButtons();
		NGUITools.SetActive(buttonGroup1, buttonHandler != null && !String.IsNullOrEmpty(buttonText));
		
		button1OnClick = buttonHandler;
		button2OnClick = null;
		cancelOnClick = null;
		onFadeFinished = fadeFinishedHandler;
		// The cancel button starts hidden; the cancel overload below shows it afterward when given
		// a handler.
		if(cancelButton != null) NGUITools.SetActive (cancelButton.gameObject, false);
		
		this.OnShow ();
		// The GameObject takes the title as displayed, after any localization.
		name = titleLabel.text;
	}

	public void Init(string title, string body, string buttonText, ButtonClicked buttonHandler, ButtonClicked cancelHandler, OnScalingFinished fadeFinishedHandler, bool doLocalization = true)
	{
		// Must run first: the base overload clears cancelOnClick and hides the cancel button,
		// which this overload then overrides.
		Init(title, body, buttonText, buttonHandler, fadeFinishedHandler, doLocalization);
		
		cancelOnClick = cancelHandler;
		if(cancelButton != null) NGUITools.SetActive (cancelButton.gameObject, cancelHandler != null);
	}

	/// <summary>
	/// Resource-priced form using button group 3, shown whenever a handler is given; its label
	/// holds the amount rather than button text.
	/// </summary>
	public void Init(string title, string body, int amount, ButtonClicked buttonHandler, GameData.ResourceCurrency resource, OnScalingFinished fadeFinishedHandler, bool doLocalization = true)
	{
		if(doLocalization) 
		{
			if (titleLabel != null) { titleLabel.text = Localization.Get(title); }
			if (bodyLabel != null) { bodyLabel.text = Localization.Get(body); }
		}
		else
		{
			if (titleLabel != null) { titleLabel.text = title; }
			if (bodyLabel != null) { bodyLabel.text = body; }
		}
		
		HideAllButtons();
		NGUITools.SetActive(buttonGroup3, buttonHandler != null);

		// CASH amounts are hundredths: 250 becomes 2.5 and is shown with the current culture's
		// currency format "C". Other resources show the whole amount through FormatInteger.
		if (resource != GameData.ResourceCurrency.CASH)
		{
			if (buttonGroup3Button1Label != null) { buttonGroup3Button1Label.text = amount.FormatInteger(" "); }
			if (buttonGroup3ResourceSprite != null) { buttonGroup3ResourceSprite.resource = resource; }
		}
		else
		{
			if (buttonGroup3Button1Label != null) { buttonGroup3Button1Label.text = (amount/100f).ToString ("C"); }
			if (buttonGroup3ResourceSprite != null) { buttonGroup3ResourceSprite.resource = resource; }
		}
		
		button1OnClick = buttonHandler;
		button2OnClick = null;
		cancelOnClick = null;
		onFadeFinished = fadeFinishedHandler;
		if(cancelButton != null) NGUITools.SetActive (cancelButton.gameObject, false);
		
		this.OnShow ();
	}
	
	public void Init(string title, string body, int amount, ButtonClicked buttonHandler, GameData.ResourceCurrency resource, ButtonClicked cancelHandler, OnScalingFinished fadeFinishedHandler, bool doLocalization = true)
	{
		Init (title, body, amount, buttonHandler, resource, fadeFinishedHandler, doLocalization);
		
		cancelOnClick = cancelHandler;
		if(cancelButton != null) NGUITools.SetActive (cancelButton.gameObject, cancelHandler != null);
	}
	
	// 2 button version - buttons default to green/red styles
	public void Init(string title, string body, string button1Text, ButtonClicked button1Handler, string button2Text, ButtonClicked button2Handler, ButtonClicked cancelHandler, OnScalingFinished fadeFinishedHandler, bool doLocalization = true, bool showCloseButton = true, string button1Style = "button.green", string button2Style = "button.red")
	{
		// Group 2 is shown unconditionally, even with null handlers or text.
		if(doLocalization) 
		{
			titleLabel.text = Localization.Get(title);
			bodyLabel.text = Localization.Get(body);
			buttonGroup2Button1Label.text = Localization.Get(button1Text);
			buttonGroup2Button2Label.text = Localization.Get(button2Text);
		}
		else
		{
			titleLabel.text = title;
			bodyLabel.text = body;
			buttonGroup2Button1Label.text = button1Text;
			buttonGroup2Button2Label.text = button2Text;
		}
		
		HideAllButtons();
		
		NGUITools.SetActive(buttonGroup2, true);	

		buttonGroup2Button1.SetStyle(button1Style);
		buttonGroup2Button2.SetStyle(button2Style);
		
		button1OnClick = button1Handler;
		button2OnClick = button2Handler;
		cancelOnClick = cancelHandler;
		onFadeFinished = fadeFinishedHandler;
		
		// Visibility follows showCloseButton alone; cancelHandler is stored even when the button
		// is hidden, so Close still reaches it.
		if(cancelButton != null) NGUITools.SetActive (cancelButton.gameObject, showCloseButton);
		
		this.OnShow ();
	}

	/// <summary>
	/// IClosable entry point: acts exactly like pressing cancel and does not hide the box itself.
	/// </summary>
	public void Close()
	{
		CancelClicked();
	}
}
