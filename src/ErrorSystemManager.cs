/*
 * Raises the game's modal dialogs and lives across scene loads: restart, in-progress, purchase
 * failure, update, acknowledgement, download failure, under-attack and banned. Most Show methods
 * first check IsBlockingDialogActive and return with only a log line if a blocking dialog is
 * already up. This means the first error wins and later ones are dropped. Before showing their
 * dialog, most of them also hide the in-progress dialog, and the restart and update paths turn off
 * the game server connection. Two coroutines let callers wait: ShowAsyncRestartDialog waits one
 * frame before showing, and ShowAcknowledgementDialog loops until the dialog's button callback
 * clears a shared flag.
 */
using System.Collections;
using UnityEngine;
using System;

public class ErrorSystemManager : Singleton<ErrorSystemManager>
{
    public GameRestartDialog restartDialog;
    public InProgressDialog inProgressDialog;

    //purchase
    public PurchaseFailureDialog purchaseFailureDialog;

    //update
    public GameUpdateDialog updateDialog;

    //ack
    public ActionAckDialog actionAckDialog;

    //failed to load content
    public DownloadFailedDialog downloadFailedDialogue;

    public UnderAttackDialog underAttackDialog;
    public PlayerBannedDialog bannedDialog;

    /// <summary>
    /// Set by ShowAcknowledgementDialog and cleared by OnAcknowledgeButtonClick; a single flag is
    /// shared by every caller of that coroutine.
    /// </summary>
    bool waitingForAcknowledgement = false;

    /// <summary>
    /// Only these four dialogs count as blocking. The acknowledgement, update, in-progress and
    /// banned dialogs being visible does not stop another dialog from opening.
    /// </summary>
    private bool IsBlockingDialogActive
    {
        get
        {
            return restartDialog.IsVisible() || purchaseFailureDialog.IsVisible() || downloadFailedDialogue.IsVisible() || underAttackDialog.IsVisible();
        }
    }

    /// <summary>
    /// Keeps the manager and its dialog references alive when scenes change, so errors can be
    /// raised from any scene.
    /// </summary>
    protected override void SingletonAwake()
    {
        DontDestroyOnLoad(this);
    }

	public void ShowConnectionErrorDialog()
	{
		string title = LanguageManager.TryAndGetLocString("errdialog.connection.title", "Connection Error!");
		string message = LanguageManager.TryAndGetLocString("errdialog.connection.msg", "Unable to connect with the server.  Check your internet connection and try again.");
		string button = LanguageManager.TryAndGetLocString("errdialog.restart.button", "Restart");
		
		ShowRestartDialog(title, message, button);
	}
	
	public void ShowSessionTimeoutDialog()
	{
        string title = LanguageManager.TryAndGetLocString("errdialog.session.title", "Session Timeout!");
		string message = LanguageManager.TryAndGetLocString("errdialog.session.msg", "You have been disconnected from Tiny Realms due to inactivity. You must restart the game to return to your realm.");
        string button = LanguageManager.TryAndGetLocString("errdialog.restart.button", "Restart"); 
        
		ShowRestartDialog(title, message, button);
	}
	
	public void ShowInactivityDialog()
	{
        string title = LanguageManager.TryAndGetLocString("errdialog.inactivity.title", "Anybody Home?");
        string message = LanguageManager.TryAndGetLocString("errdialog.inactivity.msg", "Hey Mon, we haven't seen you do anything in a while, you still there?  If so it be time to restart da game.");
        string button = LanguageManager.TryAndGetLocString("errdialog.restart.button", "Restart");
        
		ShowRestartDialog(title, message, button);
	}

    /// <summary>
    /// These three named dialogs, like the maintenance one below, pass only a key with no default
    /// text.
    /// </summary>
    public void ShowActiveOnOtherDeviceDialog()
    {
        string title = LanguageManager.TryAndGetLocString("errdialog.otherdevice.title");
        string message = LanguageManager.TryAndGetLocString("errdialog.otherdevice.msg");
        string button = LanguageManager.TryAndGetLocString("errdialog.restart.button");

        ShowRestartDialog(title, message, button);
    }

    public void ShowSessionLostDialog()
    {
        string title = LanguageManager.TryAndGetLocString("errdialog.connectionlost.title");
        string message = LanguageManager.TryAndGetLocString("errdialog.connectionlost.msg");
        string button = LanguageManager.TryAndGetLocString("errdialog.restart.button");

        ShowRestartDialog(title, message, button);
    }

	public void ShowServerMaintenanceModeDialog( )
	{
		string title = LanguageManager.TryAndGetLocString("errdialog.maintenance.title");
        string message = LanguageManager.TryAndGetLocString("errdialog.maintenance.msg");
        string button = LanguageManager.TryAndGetLocString("errdialog.restart.button");

		ShowRestartDialog(title, message, button);
	}

	/// <summary>
	/// Skips the blocking check and the in-progress hiding used by the other Show methods.
	/// </summary>
	public void ShowBannedPlayerDialog()
	{
		Debug.Log("Activating banned dialog");
		bannedDialog.Init();
		NGUITools.SetActive(bannedDialog.gameObject, true);
	}
	
	/// <summary>
	/// All the named restart-style dialogs above funnel through here, so they share the blocking
	/// check and the server shutdown. clearPlayerPrefs is handed to the dialog's Init unchanged.
	/// </summary>
	public void ShowRestartDialog( string title, string message, string button, bool clearPlayerPrefs = false)
	{
		if(IsBlockingDialogActive)
		{
			Debug.Log("Existing error dialog visible");
			return;
		}
		
		restartDialog.Init(title, message, button, clearPlayerPrefs);	
		NetworkManager.Instance.GameServer.Enabled = false; //Shut down the game server so that it doesn't start spamming reconnect attempts while restart is being processed.
		// The in-progress dialog is hidden so it does not stay up behind the restart prompt.
		NGUITools.SetActive(inProgressDialog.gameObject , false);	
		restartDialog.Show();
	}

    /// <summary>
    /// Coroutine form of ShowRestartDialog; it yields true once the dialog is shown, or at once if
    /// a blocking dialog is already visible.
    /// </summary>
    public IEnumerator ShowAsyncRestartDialog(string title, string message, string button, bool clearPlayerPrefs = false)
    {
        if (IsBlockingDialogActive)
        {
            Debug.Log("Existing error dialog visible");
            yield return true;
            yield break;
        }

        // Waits one frame before touching the dialog and the server.
        yield return null;

        restartDialog.Init(title, message, button, clearPlayerPrefs);
        NetworkManager.Instance.GameServer.Enabled = false; //Shut down the game server so that it doesn't start spamming reconnect attempts while restart is being processed.
        NGUITools.SetActive(inProgressDialog.gameObject, false);
        restartDialog.Show();

        yield return true;
    }
	
	/// <summary>
	/// Unlike the other dialogs, this one is activated directly rather than through a Show method,
	/// and stays up until HideInProgressDialog is called.
	/// </summary>
	public void ShowInProgressDialog( string title, string message, bool showCancelBtn = false)
	{
		if(IsBlockingDialogActive)
		{
			Debug.Log("Existing error dialog visible");
			return;
		}
		
		inProgressDialog.Init( title, message, showCancelBtn );
		NGUITools.SetActive(inProgressDialog.gameObject , true);
	}
	
	public void HideInProgressDialog( )
	{
		NGUITools.SetActive(inProgressDialog.gameObject , false);
	}
	
	public void ShowPurchaseErrorDialog( string title, string message, string buttonText, Purchase purchase)
	{
        if (IsBlockingDialogActive)
        {
            Debug.Log("Existing error dialog visible");
            return;
        }

        Debug.Log("Activating error dialog");
        // OnPurchaseDialogClosed is passed as the close callback; its body is empty, so closing
        // triggers nothing here.
        purchaseFailureDialog.Init(title, message, buttonText, purchase, OnPurchaseDialogClosed);
		NGUITools.SetActive(inProgressDialog.gameObject, false);	
		purchaseFailureDialog.Show();
	}
	
	public bool IsPurchaseErrorDialogVisible()
	{
		return purchaseFailureDialog.IsVisible();
	}
	
	public void OnPurchaseDialogClosed()
	{
	}
	
	/// <summary>
	/// Has no blocking check, so it opens even while a restart or other blocking dialog is visible.
	/// The skip callback is handed to the dialog.
	/// </summary>
	public void ShowGameUpdateDialog(string newVersion, bool updateRequired, SkipButtonClick callback)
	{
		string title = LanguageManager.TryAndGetLocString("errdialog.newupdate.title", "Under Attack!");
		string updBtnTxt = LanguageManager.TryAndGetLocString("errdialog.newupdate.upd.button", "Update");
		string skipBtnTxt = LanguageManager.TryAndGetLocString("errdialog.newupdate.skip.button", "Skip");
		
		string msg = null;
		
		// The required and optional texts differ only in wording; in both, newVersion fills the
		// {0} placeholder.
		if(updateRequired)
		{
		    msg = string.Format(LanguageManager.TryAndGetLocString("errdialog.newupdate.required.msg", "A new version ({0}) of Tiny Realms is now available.  You must update the game before you can continue."), newVersion);
		}
		else 
		{
			msg = string.Format(LanguageManager.TryAndGetLocString("errdialog.newupdate.optional.msg", "A new version ({0}) of Tiny Realms is now available.  We recommend that you update your game..."), newVersion);	
		}
		
		updateDialog.Init(title, msg, updBtnTxt, skipBtnTxt, updateRequired, callback);
		NetworkManager.Instance.GameServer.Enabled = false; //Shut down the game server so that it doesn't start spamming reconnect attempts while update is being processed.
		NGUITools.SetActive(inProgressDialog.gameObject , false);	
		NGUITools.SetActive(updateDialog.gameObject , true);
	}
	
	public void ShowActionAcknowledgementDialog( string title, string message, string buttonTxt, AckButtonClicked callback = null, bool useSystemDialog = false)
	{
		if(IsBlockingDialogActive)
		{
			Debug.Log("Existing error dialog visible");
			return;
		}
		
		actionAckDialog.Init(title, message, buttonTxt, callback, useSystemDialog);
		NGUITools.SetActive(inProgressDialog.gameObject , false);	
		actionAckDialog.Show();
	}

    /// <summary>
    /// This two-button overload reuses downloadFailedDialogue. Because that dialog is in the
    /// blocking set, while it is up every later dialog call that checks IsBlockingDialogActive is
    /// dropped.
    /// </summary>
    public void ShowActionAcknowledgementDialog(string title, string message, string button1Txt, string button2Txt, Action btn1Clicked, Action btn2Clicked, bool useSystemDialog = false)
    {
        if (IsBlockingDialogActive)
        {
            Debug.Log("Existing error dialog visible");
            return;
        }

        downloadFailedDialogue.Init( title, message, button1Txt, button2Txt, btn1Clicked, btn2Clicked, useSystemDialog );
        NGUITools.SetActive(inProgressDialog.gameObject, false);
        downloadFailedDialogue.Show();
    }

	/// <summary>
	/// Coroutine that shows a one-button dialog and only finishes after the button is pressed. It
	/// yields true at the end, which GUIAchievement waits on.
	/// </summary>
	public IEnumerator ShowAcknowledgementDialog( string title, string message, string buttonTxt, bool useSystemDialog = false)
	{
        if (IsBlockingDialogActive)
		{
			// When a blocking dialog is visible it ends without yielding any value.
			yield break;
		}
		
		// OnAcknowledgeButtonClick is the button callback that ends the wait loop below.
		actionAckDialog.Init( title, message, buttonTxt, OnAcknowledgeButtonClick, useSystemDialog );
		
		waitingForAcknowledgement = true;
		actionAckDialog.Show();
		
		// Polls once per frame until the button callback clears the flag.
		while(waitingForAcknowledgement)
		{
			//TRICKY, we are waiting for a UI callback, yield till its received.
			yield return null;
		}
		
		waitingForAcknowledgement = false;
		
		yield return true;
	}
	
	void OnAcknowledgeButtonClick()
	{
		waitingForAcknowledgement = false;
	}
	
	public void ShowDownloadFailedDialogue(string context, string errorMessage)
	{
	    if (IsBlockingDialogActive)
		{
			Debug.Log("Existing error dialog visible");
			return;
		}
		
		downloadFailedDialogue.Init();
		
		// The context and message are written after Init, so they are the values the dialog holds
		// when Show runs.
		downloadFailedDialogue.failureContext = context;
		downloadFailedDialogue.failureErrorMessage = errorMessage;
		
		NGUITools.SetActive(inProgressDialog.gameObject , false);
		
		downloadFailedDialogue.Show();
		
		// Pauses the scene while the failure is shown; nothing in this class unpauses it.
		SceneManager.Instance.Paused = true;
	}	
	
	public void ShowUnderAttackDialog(TimeSpan lockDuration, GameData.Faction faction)
	{
        if (IsBlockingDialogActive)
		{
			Debug.Log("Existing error dialog visible");
			return;
		}
		
		// The seconds are rounded up and one is added: a lockDuration of 90.2 seconds gives
		// CeilToInt(90.2) = 91, plus 1 = 92, which is passed to Init.
		int lockMinutes = Mathf.CeilToInt( (float)lockDuration.TotalSeconds ) + 1;
		
		underAttackDialog.Init( faction, lockMinutes );
		NGUITools.SetActive(inProgressDialog.gameObject , false);
		NGUITools.SetActive(underAttackDialog.gameObject, true);
	}

}
