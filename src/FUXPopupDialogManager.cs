/*
 * Runs as a persistent singleton that shows a faction-choice popup when the player stays idle.
 * Start launches PopupCountDown. After popupIdleWait seconds without input, the countdown shows
 * the dialog with localized text, waits for a click and hides the dialog on Button1 or Cancel.
 * Setting InputReceived stops the countdown. Each WaitForDialog method binds a local closure as
 * the click handler, polls it every frame and finally yields the clicked button.
 */
using UnityEngine;
using System;
using System.Collections;

public class FUXPopupDialogManager : Singleton<FUXPopupDialogManager> 
{
	/// <summary>
	/// Any assignment stops the countdown, even assigning false. Stopping by name works because
	/// Start launched the coroutine with the string overload.
	/// </summary>
	public bool InputReceived
	{
		set
		{
			inputReceived = value;
			StopCoroutine("PopupCountDown");
		}
		
		get
		{
			return inputReceived;
		}
	}

	public FUXPopupDialogBox fuxDialogBox;
	public UISprite dimPanel;

	private bool inputReceived = false;
	/// <summary>
	/// The idle delay is in seconds. A value of zero or less skips the popup entirely.
	/// </summary>
	private float popupIdleWait = 10.0f;

	protected override void SingletonAwake()
	{
		// The manager stays alive across scene loads, so the countdown and the dialog reference
		// survive a scene change.
		DontDestroyOnLoad(gameObject);
	}

	public void Start()
	{
		StartCoroutine("PopupCountDown");
	}

	System.Collections.IEnumerator PopupCountDown()
	{
		if (popupIdleWait <= 0.0f || fuxDialogBox == null) { 
			yield break;
		}

		yield return new WaitForSeconds(popupIdleWait);

		// Input may have arrived during the wait without the setter stopping the coroutine, so the
		// flag is checked again here.
		if(inputReceived)
			yield break;

		Coroutine<FUXPopupDialogBox.Button> result = this.StartCoroutine<FUXPopupDialogBox.Button>(WaitForDialogNoButtons(
								Localization.Get("fux.choosefaction"), 
										Localization.Get("fux.selectfaction"),
												Localization.Get("fux.tip"),
														Localization.Get("fux.learnaboutfactions")));
		
		// The countdown resumes only after the dialog coroutine finishes, that is, after a button
		// has been clicked.
		yield return result.coroutine;
		if(result.Value == FUXPopupDialogBox.Button.Button1 || result.Value == FUXPopupDialogBox.Button.Cancel)
		{			
			HideFUXPopupDialog();
		}
		else
		{
			Debug.Log("whut: " + result.Value);
		}
	}

	private void ShowFUXPopupDialog(bool show)
	{
		if(fuxDialogBox == null) {
			return;
		}
		
		if(show)
			fuxDialogBox.Show();
		else
			fuxDialogBox.Hide();
		
		if(dimPanel != null)
		{
			dimPanel.gameObject.SetActive(show);
		}
	}
	
	public void HideFUXPopupDialog()
	{
		ShowFUXPopupDialog(false);
	}

	public IEnumerator WaitForDialogWithButtons(string title, string body, string buttonText1, string buttonText2)
	{
		FUXPopupDialogBox.Button buttonClicked = FUXPopupDialogBox.Button.Undefined;
		// The anonymous delegate captures the local buttonClicked, so a click writes straight into
		// this iterator's state and ends the polling loop below.
		FUXPopupDialogBox.ButtonClicked clickedDelegate = delegate(System.Object sender, FUXPopupDialogBox.FUXPopupDialogBoxEventArgs args)
		{
			buttonClicked = (FUXPopupDialogBox.Button)args.buttonPressed;
		};
		
		if(fuxDialogBox != null)
		{
			fuxDialogBox.Init(title, body, buttonText1, clickedDelegate, buttonText2, clickedDelegate);
			ShowFUXPopupDialog(true);
		}
		
		while(buttonClicked == FUXPopupDialogBox.Button.Undefined)
		{
			yield return null;
		}
				
		// The clicked button is yielded as the last item, so whatever drives this enumerator can
		// read the choice.
		yield return buttonClicked;
	}

	public IEnumerator WaitForDialogNoButtons(string title, string body1, string bodyTitle2, string body2)
	{
		FUXPopupDialogBox.Button buttonClicked = FUXPopupDialogBox.Button.Undefined;
		FUXPopupDialogBox.ButtonClicked clickedDelegate = delegate(System.Object sender, FUXPopupDialogBox.FUXPopupDialogBoxEventArgs args)
		{
			buttonClicked = (FUXPopupDialogBox.Button)args.buttonPressed;
		};
		
		if(fuxDialogBox != null)
		{
			// The same closure serves as both the button handler and the cancel handler, so either
			// click ends the wait.
			fuxDialogBox.Init(title, body1, bodyTitle2, body2, clickedDelegate, clickedDelegate);
			ShowFUXPopupDialog(true);
		}
		
		while(buttonClicked == FUXPopupDialogBox.Button.Undefined)
		{
			yield return null;
		}
		
		yield return buttonClicked;
	}
}
