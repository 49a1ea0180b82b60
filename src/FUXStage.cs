/*
 * Holds the settings for one tutorial step: scene, realm id string, full-screen mask choice, main
 * dialog text and position flags. It also holds setup and completion callbacks, exposed as events
 * that OnSetup and OnComplete raise.
 */
using System;

public class FUXStage
{
	/// <summary>
	/// The short form sets only the scene and realm; the other fields keep their defaults and both
	/// events stay empty, so OnSetup and OnComplete do nothing.
	/// </summary>
	public FUXStage(GameScene scene, string realm)
	{
		this.gameScene = scene;
		this.realmId = realm;
	}

	public FUXStage(GameScene scene, string realm, bool useDefaultFullScreenObj, FUXScreenPoint defaultScreenPoint, UnityEngine.GameObject FUXSpecialFullScreenGO, bool showDialog, bool reloadDialog, string dialogTitle, string dialogText, bool showDialogTap, bool useDialogBotPos, bool useDialogCPos, bool useDialogRPos, OnSetupDelegate setupDel, OnCompleteDelegate completeDel)
	{
		this.gameScene = scene;
		this.realmId = realm;
		this.useDefaultFullScreenGameObj = useDefaultFullScreenObj;
		this.defaultFullScreenPoint = defaultScreenPoint;
		this.specialFullScreenPrefab = FUXSpecialFullScreenGO;
		this.useMainDialog = showDialog;
		this.reloadMainDialog = reloadDialog;
		this.mainDialogTitle = dialogTitle;
		this.mainDialogText = dialogText;
		this.showMainDialogTapToContinue = showDialogTap;
		this.useDialogBottomPos = useDialogBotPos;
		this.useDialogCenterPos = useDialogCPos;
		this.useDialogRightPos = useDialogRPos;
		// Delegates are added to the events; passing null leaves the event null, which OnSetup and
		// OnComplete check for before raising it.
		this.onSetup += setupDel;
		this.onComplete += completeDel;
	}

	public event OnSetupDelegate onSetup;
	public event OnCompleteDelegate onComplete;

	public void OnSetup(object sender, EventArgs args)
	{
		// Both raisers pass sender and args straight through to every subscribed handler in
		// subscription order.
		if (this.onSetup != null)
		{
			this.onSetup(sender, args);
		}
	}
	
	public void OnComplete(object sender, EventArgs args)
	{
		if (this.onComplete != null)
		{
			this.onComplete(sender, args);
		}
	}

	public GameScene gameScene;
	public string realmId;
	public bool useDefaultFullScreenGameObj;
	public FUXScreenPoint defaultFullScreenPoint;
	public UnityEngine.GameObject specialFullScreenPrefab;	
	public bool useMainDialog;
	public bool reloadMainDialog;
	public string mainDialogTitle;
	public string mainDialogText;
	public bool showMainDialogTapToContinue;
	public bool useDialogBottomPos;
	public bool useDialogCenterPos;
	public bool useDialogRightPos;
	
	public delegate void OnSetupDelegate(object sender, EventArgs args);
	public delegate void OnCompleteDelegate(object sender, EventArgs args);
}
