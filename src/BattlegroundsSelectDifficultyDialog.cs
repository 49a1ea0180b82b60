/*
 * Lets the player choose Easy, Medium or Hard for battlegrounds. Each button starts
 * SendBattlegroundsDifficultyRequest. It shows a progress dialog, polls the server request each
 * frame, and then either records the difficulty on the account and hides the panel, or shows a
 * localized error popup and waits until it is dismissed. CheckPanelRequirements compares a
 * difficulty rating's rank, stronghold and barracks requirements with the player stats held in
 * this class. It enables or disables the matching button and greys out the card.
 */
using UnityEngine;
using System.Collections;

public class BattlegroundsSelectDifficultyDialog : HUDPrefabItem
{
	/// <summary>
	/// Player stats that CheckPanelRequirements compares against each rating's requirements.
	/// </summary>
	int playerBGRank = 0;
	int playerMaxBarracksLvl = 0;
	int playerStrongholdLvl = 0;

	public GameObject easyCard;
	public GameObject mediumCard;
	public GameObject hardCard;
    public UISprite dwarfSprite;
    public UISprite humanSprite;
    public UISprite teguSprite;
	public ELNERO_UIButton easyBtn;
	public ELNERO_UIButton medBtn;
	public ELNERO_UIButton hardBtn;
	public UISprite easyCheckmark;
	public UISprite medCheckmark;
	public UISprite hardCheckmark;
	public ELNERO_UILabel easy1StarLabel;
	public ELNERO_UILabel easy2StarLabel;
	public ELNERO_UILabel easy3StarLabel;
	public ELNERO_UILabel med1StarLabel;
	public ELNERO_UILabel med2StarLabel;
	public ELNERO_UILabel med3StarLabel;
	public ELNERO_UILabel hard1StarLabel;
	public ELNERO_UILabel hard2StarLabel;
	public ELNERO_UILabel hard3StarLabel;
	public GameObject easyRequirementMessageGO;
	public ELNERO_UILabel easyRequirementMessage;
	public GameObject medRequirementMessageGO;
	public ELNERO_UILabel medRequirementMessage;
	public GameObject hardRequirementMessageGO;
	public ELNERO_UILabel hardRequirementMessage;

	private GarleVel.Realm.Realm _realm;

	BattlegroundsDashboard _bgdashboard;

	/// <summary>
	/// Caches the first non-null active realm it finds and keeps it for the component's lifetime,
	/// even if the active realm changes later.
	/// </summary>
	private GarleVel.Realm.Realm realm
	{ 
		get
		{
			if (_realm == null) {
				_realm = PlayerDataManager.Instance.GetActiveRealm ();
			}
			return _realm;
		}
	}

	/// <summary>
	/// Found once among the Manager's children and then reused.
	/// </summary>
	private BattlegroundsDashboard BGDashboard
	{ 
		get 
		{ 
			if(_bgdashboard == null)
				_bgdashboard = Manager.GetComponentInChildren<BattlegroundsDashboard>();
			return _bgdashboard;
		}
	}

	public override void Show()
	{
		base.Show();
	}

	/// <summary>
	/// Rank and stronghold are checked first and win over barracks; the barracks requirement is
	/// tested only when both of those pass. Example: with reqBGRank 2 and reqStrongholdLvl 5
	/// against a player at rank 3 and stronghold 4, the first message is formatted with 5 and the
	/// rank's title. An unknown rank id shows "0" as the rank text.
	/// </summary>
	void CheckPanelRequirements(BattlegroundsRules.DifficultyRating rating, ELNERO_UIButton button, GameObject card, GameObject messageGO, ELNERO_UILabel label)
	{
		bool hasErrors = false;
		string errorMessage = string.Empty;
		string requirementString = LanguageManager.TryAndGetLocString ("battlegrounds.difficulty.requirement", "Requires Level {0} Stronghold & {1} Rank");
		BattlegroundsRules.RankDefinition diffBGRankDef = Singleton<BattlegroundsRules>.Instance.GetRankById(rating.reqBGRank);
		string bgRankString = diffBGRankDef == null ? "0" : diffBGRankDef.Title;

		if (rating.reqBGRank > playerBGRank || rating.reqStrongholdLvl > playerStrongholdLvl) 
		{
			hasErrors = true;
			errorMessage = string.Format(requirementString, rating.reqStrongholdLvl, bgRankString);
		} else if (rating.reqMinBarracksLvl > playerMaxBarracksLvl) 
		{
			hasErrors = true;
			requirementString = LanguageManager.TryAndGetLocString ("battlegrounds.difficulty.requirement2", "Requires Level {0} Stronghold & {1} Rank & Level {2} Barracks");
			errorMessage = string.Format (requirementString, rating.reqStrongholdLvl, bgRankString, rating.reqMinBarracksLvl);
		}
		// When a rating passes, the message is cleared to empty, hidden, and the card is
		// un-greyed. When it fails, the button is disabled and every UISprite under the card,
		// inactive ones included, is greyed.
		button.isEnabled = !hasErrors;
		NGUITools.SetActive (messageGO, hasErrors);
		label.text = errorMessage;
		UISprite[] sprites = card.GetComponentsInChildren<UISprite>(true);
		for(int i = 0, count = sprites.Length; i < count; ++i)
		{
			UISprite sprite = sprites[i];
			sprite.SetGreyedOut(hasErrors);
		}
	}

	public void CancelClicked()
	{
		Manager.TransitionImmediately(RealmViewHUDManager.Panels.BattlegroundsSelectDifficulty, RealmViewHUDManager.PanelActions.Hide);
	}

	public void EasyClicked()
	{
		StartCoroutine (SendBattlegroundsDifficultyRequest (GameData.BattlegroundsDifficulty.EASY));
	}

	public void MediumClicked()
	{
		StartCoroutine (SendBattlegroundsDifficultyRequest (GameData.BattlegroundsDifficulty.MEDIUM));
	}

	public void HardClicked()
	{
		StartCoroutine (SendBattlegroundsDifficultyRequest (GameData.BattlegroundsDifficulty.HARD));
	}

	/// <summary>
	/// Shared by all three difficulty buttons; only the enum value differs.
	/// </summary>
	IEnumerator SendBattlegroundsDifficultyRequest(GameData.BattlegroundsDifficulty diff)
	{
		string title = LanguageManager.TryAndGetLocString("errdialog.spendingCrystal.title", "Please wait");
		string msg = LanguageManager.TryAndGetLocString("errdialog.spendingCrystal.msg", "Updating your realm...");
		
		Singleton<ErrorSystemManager>.Instance.ShowInProgressDialog(title, msg, false);
		
		using (BattlegroundsDifficultyRequest bgReq = new BattlegroundsDifficultyRequest(diff))
		{
			bgReq.SendToServer();
			// Yields one frame per check until the server call finishes.
			while (!bgReq.IsComplete)
			{
				yield return null;
			}
			
			// A null response is treated as failure.
			bool success = bgReq.response != null ? bgReq.response.success : false;
			
			if(!success)
			{
				Debug.Log("Sending battlegrounds difficulty request failed!");
				Singleton<ErrorSystemManager>.Instance.HideInProgressDialog();

				const string titleText  = "errdialog.battlegrounds.fail.title";
				const string bodyText   = "errdialog.battlegrounds.faildifficulty";
				string okText           = Localization.Get("errdialog.achieve.error.button");

				// The popup runs as a coroutine hosted on the BaseBuildingManager singleton.
				// Yielding its inner coroutine keeps this request coroutine waiting until the
				// player dismisses it, and the chosen button is then read from okDialog.Value.
				BaseBuildingManager bbm = Singleton<BaseBuildingManager>.Instance;

				Coroutine<PopUpDialogBox.Button> okDialog = bbm.StartCoroutine<PopUpDialogBox.Button>(Singleton<DialogManager>.Instance.WaitForDialog(Localization.Get(titleText), Localization.Get(bodyText), okText, false));
				yield return okDialog.coroutine;
				if (okDialog.Value == PopUpDialogBox.Button.Button1)
				{
					yield return false;
				}
			}
			else
			{
				// The account's difficulty changes only after the server reports success, and the
				// in-progress dialog is closed before the panel transitions away.
				PlayerDataManager.Instance.GetAccount().bgDifficulty = diff;
				
				Singleton<ErrorSystemManager>.Instance.HideInProgressDialog();
				Manager.Transition (RealmViewHUDManager.Panels.BattlegroundsSelectDifficulty, RealmViewHUDManager.PanelActions.Hide);
			}
		}
	}
}
