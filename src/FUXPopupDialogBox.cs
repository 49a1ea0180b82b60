/*
 * Sets up a popup dialog and reports which of its buttons was clicked. Each Init overload fills
 * the title and first body label, shows or hides the second body, divider line, nickname object,
 * cancel button and top-right knot, enables one of the two button groups and stores the click
 * callbacks. Button1Clicked, Button2Clicked and CancelClicked forward to whatever callback the
 * latest Init stored, passing a shared static event-args instance. A null callback makes the click
 * a no-op, so Init has to run before clicks reach anyone.
 */
using UnityEngine;
using System;

public class FUXPopupDialogBox : HUDPrefabItem
{
	/// <summary>
	/// The constructor is private, so only the three static instances below ever exist. Handlers
	/// therefore never receive Button.Undefined and can compare the args by reference.
	/// </summary>
	public class FUXPopupDialogBoxEventArgs : EventArgs
	{
		public Button buttonPressed;

		public static readonly FUXPopupDialogBoxEventArgs Button1 =
			new FUXPopupDialogBoxEventArgs(Button.Button1);

		public static readonly FUXPopupDialogBoxEventArgs Button2 = 
			new FUXPopupDialogBoxEventArgs(Button.Button2);

		public static readonly FUXPopupDialogBoxEventArgs Cancel = 
			new FUXPopupDialogBoxEventArgs(Button.Cancel);

		private FUXPopupDialogBoxEventArgs(Button button)
		{
			this.buttonPressed = button;
		}
	}
	
	/// <summary>
	/// Undefined is the enum's default value. The manager's wait loops treat it as "nothing clicked
	/// yet", so it must stay distinct from the three real buttons.
	/// </summary>
	public enum Button
	{
		Undefined,
		Button1,
		Button2,
		Cancel
	}
	
	public delegate void ButtonClicked(object sender, FUXPopupDialogBoxEventArgs e);

	public ELNERO_UILabel titleLabel;
	public ELNERO_UILabel bodyLabel1;
	public ELNERO_UILabel bodyTitle2;
	public ELNERO_UILabel bodyLabel2;
	
	public GameObject nicknameGO;
	public GameObject lineSpriteGO;

	public ELNERO_UIButton cancelButton;
	
	public GameObject topRightKnot;
	public GameObject buttonGroup1;
	public GameObject buttonGroup2;	

	public ELNERO_UILabel buttonGroup2Button1Label;
	public ELNERO_UILabel buttonGroup2Button2Label;
	
	/// <summary>
	/// These are replaced on every Init call and invoked by the click methods below; null means
	/// that click is ignored.
	/// </summary>
	private ButtonClicked button1OnClick;
	private ButtonClicked button2OnClick;
	private ButtonClicked cancelOnClick;
	
	/// <summary>
	/// These read-only views return whatever the last Init wrote into the labels.
	/// </summary>
	public string titleText
	{
		get { return titleLabel.text; }
	}
	
	public string bodyText1
	{
		get { return bodyLabel1.text; }
	}

	public string bodyTitleText2
	{
		get { return bodyTitle2.text; } 
	}

	public string bodyLabelText2
	{
		get { return bodyLabel2.text; } 
	}
	
	#region Callbacks

	public override void OnDeactivated()
	{
		base.OnDeactivated();
	}

	#endregion
	
	#region Button Event Handlers
	
	/// <summary>
	/// The static Button1 args instance is passed rather than a new one, so every click shares that
	/// object.
	/// </summary>
	public void Button1Clicked()
	{
		if(button1OnClick != null)
			button1OnClick(this, FUXPopupDialogBoxEventArgs.Button1);
	}
	
	public void Button2Clicked()
	{
		if(button2OnClick != null)
			button2OnClick(this, FUXPopupDialogBoxEventArgs.Button2);
	}
	
	public void CancelClicked()
	{
		if(cancelOnClick != null) 
			cancelOnClick(this, FUXPopupDialogBoxEventArgs.Cancel);
	}
	
	#endregion
	
	#region Public Methods
	
	/// <summary>
	/// Both groups are switched off first so each Init can then enable exactly one of them.
	/// </summary>
	private void HideAllButtons()
	{
		NGUITools.SetActive(buttonGroup1, false);
		NGUITools.SetActive(buttonGroup2, false);
	}
	
	/// <summary>
	/// This layout shows the second body title and text, the divider, group 1 with buttonHandler,
	/// and the cancel button wired to cancelHandler. Button 2's callback is cleared and the
	/// top-right knot is hidden. The optional objects are null-checked, but the title label, first
	/// body label and button groups are used unchecked.
	/// </summary>
	public void Init(string title, string body1, string bodyT2, string body2, ButtonClicked buttonHandler, ButtonClicked cancelHandler)
	{
		titleLabel.text = title;
		bodyLabel1.text= body1;
		if (bodyTitle2 != null)
			bodyTitle2.gameObject.SetActive(true);
		if (bodyLabel2 != null)
			bodyLabel2.gameObject.SetActive(true);
		if (bodyTitle2 != null)
			bodyTitle2.text = bodyT2;
		if (bodyLabel2 != null)
			bodyLabel2.text = body2;
		if (lineSpriteGO != null)
			lineSpriteGO.SetActive(true);
		if (nicknameGO != null)
			nicknameGO.SetActive(false);
		cancelOnClick = cancelHandler;
		HideAllButtons();
		NGUITools.SetActive(buttonGroup1, true);
		button1OnClick = buttonHandler;
		button2OnClick = null;
		if (cancelButton != null)
			NGUITools.SetActive(cancelButton.gameObject, true);
		NGUITools.SetActive(topRightKnot, false);
	}

	/// <summary>
	/// This two-button layout fills the group 2 button labels and binds one handler to each button.
	/// The second body is hidden. The cancel callback is cleared and its button hidden, so only the
	/// two labelled buttons can report a choice.
	/// </summary>
	public void Init(string title, string body1, string button1Text, ButtonClicked button1Handler, string button2Text, ButtonClicked button2Handler)
	{
		titleLabel.text = title;
		bodyLabel1.text= body1;
		if (bodyTitle2 != null)
			bodyTitle2.gameObject.SetActive(false);
		if (bodyLabel2 != null)
			bodyLabel2.gameObject.SetActive(false);
		if (lineSpriteGO != null)
			lineSpriteGO.SetActive(true);
		if (nicknameGO != null)
			nicknameGO.SetActive(false);
		HideAllButtons();
		NGUITools.SetActive(buttonGroup2, true);
		buttonGroup2Button1Label.text = button1Text;
		buttonGroup2Button2Label.text = button2Text;
		button1OnClick = button1Handler;
		button2OnClick = button2Handler;
		cancelOnClick = null;
		if (cancelButton != null)
			NGUITools.SetActive(cancelButton.gameObject, false);
		NGUITools.SetActive(topRightKnot, true);
	}

	/// <summary>
	/// This single-button layout swaps the divider for the nickname object. It shows group 1 bound
	/// to button1Handler and disables cancel.
	/// </summary>
	public void Init(string title, string body1, ButtonClicked button1Handler)
	{
		titleLabel.text = title;
		bodyLabel1.text= body1;
		if (bodyTitle2 != null)
			bodyTitle2.gameObject.SetActive(false);
		if (bodyLabel2 != null)
			bodyLabel2.gameObject.SetActive(false);
		if (lineSpriteGO != null)
			lineSpriteGO.SetActive(false);
		if (nicknameGO != null)
			nicknameGO.SetActive(true);
		HideAllButtons();
		NGUITools.SetActive(buttonGroup1, true);
		button1OnClick = button1Handler;
		cancelOnClick = null;
		if (cancelButton != null)
			NGUITools.SetActive(cancelButton.gameObject, false);
		NGUITools.SetActive(topRightKnot, true);
	}

	/// <summary>
	/// This uses the same visible layout as the single-button overload, with group 1 shown and
	/// cancel disabled, but it also stores a handler for button 2.
	/// </summary>
	public void Init(string title, string body1, ButtonClicked button1Handler, ButtonClicked button2Handler)
	{
		titleLabel.text = title;
		bodyLabel1.text= body1;
		if (bodyTitle2 != null)
			bodyTitle2.gameObject.SetActive(false);
		if (bodyLabel2 != null)
			bodyLabel2.gameObject.SetActive(false);
		if (lineSpriteGO != null)
			lineSpriteGO.SetActive(false);
		if (nicknameGO != null)
			nicknameGO.SetActive(true);
		HideAllButtons();
		NGUITools.SetActive(buttonGroup1, true);
		button1OnClick = button1Handler;
		button2OnClick = button2Handler;
		cancelOnClick = null;
		if (cancelButton != null)
			NGUITools.SetActive(cancelButton.gameObject, false);
		NGUITools.SetActive(topRightKnot, true);
	}
	
	#endregion
}
