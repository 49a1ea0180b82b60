/*
 * Fills one battle-history card in the battlegrounds UI and lets the player claim its reward.
 * Assigning Message runs Setup, which clears the card's cached state and looks up the player's
 * combat record for the battle's instance. Setup then fills the title and result text, the
 * timestamp, the versus line, the score bar, the reward figures and the tile hex. ClaimReward
 * disables the button and starts a coroutine that sends the claim to the server. On success the
 * coroutine credits the player's crystals, gold and ironite, marks the record CLAIMED and fires
 * events for listeners.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameData;

public class GUIBGBattleCard : FlippableCard
{
	public const string PREFAB_NAME = "GUIBGBattleCard";
	private const string DEFAULT_TEXT_COLOR = "color.text.default";
	private const string WIN_TEXT_COLOR = "color.text.green";
	private const string LOSE_TEXT_COLOR = "color.text.red";

	/// <summary>
	/// Setup fills both fields: the shown battle, and the player's combat record found by that
	/// battle's instance id. combatData stays null when no record exists, and the methods below
	/// check for that.
	/// </summary>
	private BattlegroundsBattleHistory battleHistory;
	private BattlegroundsPlayerCombatData combatData;
	private Vector3 medalScale;

	public ELNERO_UILabel winLoseLabel;

	public UISprite orcSprite;

	public UISprite goblinSprite;

	public ELNERO_UILabel locationNameLabel;
	public ELNERO_UILabel goldEarnedLabel;
	public ELNERO_UILabel ironiteEarnedLabel;
	public ELNERO_UILabel crystalEarnedLabel;
	public ELNERO_UILabel timestampLabel;
	public ELNERO_UIButton claimButton;
	public ELNERO_UILabel claimButtonLabel;

	public ELNERO_UILabel frontTitleLabel;
	public ELNERO_UILabel factionVsLabel;

	public ELNERO_UILabel battlesContribAmountLabel;
	public ELNERO_UILabel winsContribAmountLabel;
	public ELNERO_UILabel lossContribAmountLabel;
	public ELNERO_UILabel victoryAmountContribLabel;

	public GameObject battleBarContainer;

	private GUIBattlegroundBar battlegroundBar;

	public GameObject hexIconParent;
	
	private BattlegroundsBattleHistory message;

	/// <summary>
	/// Setting a history rebuilds the whole card through Setup, so every label follows the new
	/// value.
	/// </summary>
	public BattlegroundsBattleHistory Message
	{
		get { return this.message; }
		set
		{
			this.message = value;
			this.Setup(this.message);
		}
	}

	private BattlegroundsOverviewDialog _BGDialog;

	/// <summary>
	/// Looks up the dialog among the card's parents on first use. Reset clears it, so a pooled card
	/// that is reused under another parent looks again.
	/// </summary>
	public BattlegroundsOverviewDialog BGDialog
	{
		get
		{
			if (_BGDialog == null)
			{
				_BGDialog = this.GetComponentInParent<BattlegroundsOverviewDialog>();
			}
			return _BGDialog;
		}
		set { _BGDialog = value; }
	}

	private GUIBGHexSprite mHexIcon;

	/// <summary>
	/// Takes a hex sprite from ObjectManager on first use, places it under hexIconParent and resets
	/// its local transform. The same hex is reused for every later battle this card shows.
	/// </summary>
	private GUIBGHexSprite hexIcon
	{
		get
		{
			if (this.mHexIcon == null)
			{
				this.mHexIcon = Singleton<ObjectManager>.Instance.GetObject("BattlegroundsHexSpriteCard").GetComponent<GUIBGHexSprite>();
				this.mHexIcon.transform.parent = this.hexIconParent.transform;
				this.mHexIcon.transform.LocalPRSReset();
			}
			return this.mHexIcon;
		}
	}

	/// <summary>
	/// These cache the event checks below. A cache is set only when both battleHistory and
	/// combatData exist. Reset clears the flags so a new battle computes them again.
	/// </summary>
	private bool isBGEventSet = false;
	private bool isBGEvent = false;
	private bool isBGEventTypeSet = false;
	private BattlegroundsEventType bgEventType;

	/// <summary>
	/// Any event type other than NONE counts as an event. Without a combat record the value is not
	/// cached and stays false after Reset.
	/// </summary>
	public bool IsBGEvent
	{
		get
		{
			if (!isBGEventSet && battleHistory != null && combatData != null)
			{
				isBGEvent = combatData.EventType != BattlegroundsEventType.NONE;
				isBGEventSet = true;
			}
			return isBGEvent;
		}
	}

	public BattlegroundsEventType BGEventType
	{
		get
		{
			if (!isBGEventTypeSet && battleHistory != null && combatData != null )
			{
				bgEventType = combatData.EventType;
				isBGEventTypeSet = true;
			}
			return bgEventType;
		}
	}

	void OnReturnedToObjectPool()
	{
		// Clears per-battle state so the card starts clean when it is shown again.
		this.Reset ();
	}
	
	/// <summary>
	/// Re-enables the claim button with the "collect" label and drops the event caches. The score
	/// bar and the hex icon are not touched here because they are reused.
	/// </summary>
	public void Reset()
	{
		BGDialog = null;
		battleHistory = null;
		claimButton.isEnabled = true;
		claimButtonLabel.text = Localization.Get("battlegrounds.battleHistory.collect");
		isBGEventSet = false;
		isBGEvent = false;
		isBGEventTypeSet = false;
	}

	void Setup(BattlegroundsBattleHistory source)
	{
		// Reset has to run before the new history and record are stored, or the event getters
		// would keep values cached from the previous battle.
		Reset();
		battleHistory = source;
		combatData = PlayerDataManager.Instance.battlegrounds.GetPlayerCombatDataByInstanceId(battleHistory.Instance);

		// Orc and goblin events get their own title and art. Any other event, and any non-event
		// battle, uses the plain title with both sprites hidden.
		if (IsBGEvent)
		{
			if (BGEventType == BattlegroundsEventType.ORC_INVASION)
			{
				this.frontTitleLabel.text = Localization.Get("battlegrounds.battlegrounds.titleorcs");
				this.orcSprite.gameObject.SetActive(true);
				this.goblinSprite.gameObject.SetActive(false);
			}
			else if (BGEventType == BattlegroundsEventType.GOBLIN_INSURRECTION)
			{
				this.frontTitleLabel.text = Localization.Get("battlegrounds.battlegrounds.titlegoblins");
				this.orcSprite.gameObject.SetActive(false);
				this.goblinSprite.gameObject.SetActive(true);
			}
			else
			{
				this.frontTitleLabel.text = Localization.Get("battlegrounds.battlegrounds.title");
				this.orcSprite.gameObject.SetActive(false);
				this.goblinSprite.gameObject.SetActive(false);
			}
		}
		else
		{
			this.frontTitleLabel.text = Localization.Get("battlegrounds.battlegrounds.title");
			this.orcSprite.gameObject.SetActive(false);
			this.goblinSprite.gameObject.SetActive(false);
		}

		// Any result other than WIN shows the defeat text and disables claiming with the "no
		// reward" label.
		if (source.Result == BattlegroundsBattleHistory.CombatResult.WIN)
		{
			this.winLoseLabel.text = string.Format(Localization.Get("battlegrounds.battleHistory.victory"), Localization.Get("faction." + PlayerDataManager.Instance.GetAccount().bgFaction.ToString()) );
			this.winLoseLabel.SetStyleColor(WIN_TEXT_COLOR);
		}
		else
		{
			this.winLoseLabel.text = string.Format(Localization.Get("battlegrounds.battleHistory.defeat"), Localization.Get("faction." + PlayerDataManager.Instance.GetAccount().bgFaction.ToString()));
			this.winLoseLabel.SetStyleColor(LOSE_TEXT_COLOR);
			
			this.claimButton.isEnabled = false;
			this.claimButtonLabel.text = Localization.Get("battlegrounds.battleHistory.noReward");
		}
		
		// The cast drops fractions, so a battle 3700.9 seconds ago gives 3700. The duration is
		// then inserted into the "time.when" text.
		int totalSeconds = (int)(ServerTime.ServerNow - source.TimeStamp).TotalSeconds;
		string time = GarleVel.Utils.TimeUtils.TimeDurationToString( totalSeconds, " ");
		time = string.Format(Localization.Get("time.when"), time);
		this.timestampLabel.text = time;

		// UpdatePlayerThings runs after the result branch, so its claimed or no-reward labels can
		// override the text set above.
		SetFactionVsLabel();
		UpdateBars();
		UpdatePlayerThings();
		UpdateTileThings();
	}

	void SetFactionVsLabel()
	{
		this.factionVsLabel.text = string.Format(Localization.Get("battlegrounds.battleHistory.versus"), LanguageManager.GetFactionString(battleHistory.GetAttackingFaction()), LanguageManager.GetFactionString(battleHistory.GetDefendingFaction()));
	}

	void UpdateTileThings()
	{
		BattlegroundsTileInstance instance = this.battleHistory.TileInstance;
		// The location text falls back to "{0} {1}", which places the zone name before the region
		// name.
		string textFormat = LanguageManager.TryAndGetLocString("battlegrounds.battleHistory.location", "{0} {1}");
		string zoneStr = LanguageManager.TryAndGetString(instance.zone, null);
		string regionStr = LanguageManager.TryAndGetString(instance.region, null);
		this.locationNameLabel.text = string.Format(textFormat, zoneStr, regionStr);

		// Reset hides every hex part. For a special tile, Setup(special) shows its outpost sprite
		// and showIcon turns off the terrain icon. The terrain call then passes reset false so the
		// special sprite stays visible.
		this.hexIcon.Reset();
		bool showIcon = true;
		if (instance.special != BattlegroundsSpecialTile.NONE)
		{
			hexIcon.Setup(instance.special);
			showIcon = false;
		}

		hexIcon.Setup(instance.terrain, battleHistory.GetWinner(), showIcon, false);
		// Set last because Reset on the hex hides the background.
		hexIcon.ShowBackground = true;
	}

	void UpdatePlayerThings()
	{ 
		// Without a combat record there is nothing to claim or count. The button is disabled and
		// the reward and contribution labels keep their previous text.
		if (this.combatData == null)
		{
			UnityEngine.Debug.LogError("Could not get Combat Data for " + battleHistory.Instance);
			this.claimButton.isEnabled = false;
			return;
		}

		if (this.combatData.Status == BattlegroundsSlotData.SlotStatus.CLAIMED)
		{
			this.claimButtonLabel.text = Localization.Get("battlegrounds.battleHistory.rewardClaimed");
			this.claimButton.isEnabled = false;
		}

		// This check runs after the CLAIMED check, so a record with no reward shows "no reward"
		// even when it is marked claimed.
		if (!combatData.HasReward)
		{
			this.claimButton.isEnabled = false;
			this.claimButtonLabel.text = Localization.Get("battlegrounds.battleHistory.noReward");
		}

		this.goldEarnedLabel.text = GarleVel.Utils.Text.FormatInteger(combatData.RewardGold, " ");
		this.ironiteEarnedLabel.text = GarleVel.Utils.Text.FormatInteger(combatData.RewardIronite, " ");
		this.crystalEarnedLabel.text = GarleVel.Utils.Text.FormatInteger(combatData.RewardCrystals, " ");

		this.winsContribAmountLabel.text = combatData.Wins.ToString();
		this.lossContribAmountLabel.text = combatData.Losses.ToString();
		// The battle count is the sum of wins and losses: 3 wins and 2 losses show 5.
		this.battlesContribAmountLabel.text = (combatData.Wins + combatData.Losses).ToString();
		this.victoryAmountContribLabel.text = combatData.Points.ToString();
	}

	void UpdateBars()
	{
		// Without the opposing battle there are no points to compare, so the bar is left
		// unchanged.
		if (battleHistory.OtherBattle == null)
		{
			UnityEngine.Debug.LogError("other battle is null");
			return;
		}

		// The bar is built only once for each card and is reused. Adding 150 to every widget depth
		// makes NGUI draw the bar above the card's own widgets.
		if (this.battlegroundBar == null)
		{
			this.battlegroundBar = GUIBattlegroundBar.Create(GUIBattlegroundBar.BattlegroundBarSize.SMALL);
			this.battlegroundBar.transform.parent = this.battleBarContainer.transform;
			this.battlegroundBar.transform.LocalPRSReset();
			foreach (UIWidget widget in this.battlegroundBar.GetComponentsInChildren<UIWidget>(true))
			{
				widget.depth += 150;
			}
			this.battlegroundBar.Style = GUIBattlegroundBar.BattlegroundBarStyle.NONE;
		}
		int points;
		int otherPoints;
		// The points are swapped as needed so that points always belong to the attacker and
		// otherPoints to the defender, in the same order as the factions passed to UpdateBars. If
		// this history is from the defending side, its own points go second.
		if (battleHistory.IsAttacker())
		{
			points = battleHistory.Points;
			otherPoints = battleHistory.OtherBattle.Points;
		}
		else
		{
			points = battleHistory.OtherBattle.Points;
			otherPoints = battleHistory.Points;
		}
		PlayerDataManager pDataManager = PlayerDataManager.Instance;
		Faction pfaction = pDataManager.GetAccount().bgFaction;
		// The percentage becomes a fraction, so 65 becomes 0.65. Without a combat record the
		// fraction is 0.
		float winFraction = (combatData != null) ? combatData.AttackerWinPercent * 0.01f : 0f;
		this.battlegroundBar.UpdateBars(pfaction, battleHistory.GetAttackingFaction(), points, battleHistory.GetDefendingFaction(), otherPoints, winFraction);

	}

	/// <summary>
	/// Returns the GUIBGBattleCard component of the object taken from ObjectManager under
	/// PREFAB_NAME. A missing object or component is logged.
	/// </summary>
	public static GUIBGBattleCard Create()
	{
		GameObject prefab = ObjectManager.Instance.GetObject(PREFAB_NAME);

		if (prefab == null)
		{
			Debug.LogError("Error creating GUIBGBattleCard: Prefab not found in ObjectManager");
		}

		GUIBGBattleCard card = prefab.GetComponent<GUIBGBattleCard>();
		if (card == null)
		{
			Debug.LogError("GUIBGBattleCard script not found on prefab");
		}

		return card;
	}

	/// <summary>
	/// Runs only when a parent dialog is found: it clears that dialog's new indicators and fires
	/// ReadBGMessagesEventArgs with the dialog as sender.
	/// </summary>
	private void ClearNewIndicators()
	{
		if (this.BGDialog != null)
		{
			this.BGDialog.ClearAppropriateNewIndicators(false);
			Dispatcher.FireEvent(this.BGDialog, ReadBGMessagesEventArgs.Default);
		}
	}

	public void ClaimReward()
	{
		// The button is disabled before the request starts, so repeated clicks cannot send a
		// second claim while the first is in flight.
		this.claimButton.isEnabled = false;
		StartCoroutine(DoClaimReward());
	}

	IEnumerator DoClaimReward()
	{
		Singleton<ErrorSystemManager>.Instance.ShowInProgressDialog(Localization.Get("errdialog.achieve.inprogress.title"), Localization.Get("errdialog.achieve.inprogress.msg"), false);
		// The using block disposes the request when the coroutine finishes, on either path.
		using (BattlegroundsClaimRewardRequest claimedReward = new BattlegroundsClaimRewardRequest(this.battleHistory.Instance))
		{
			claimedReward.SendToServer();
			// Waits one frame at a time until the request completes, with the in-progress dialog
			// blocking the screen.
			while (!claimedReward.IsComplete)
			{
				yield return null;
			}

			Singleton<ErrorSystemManager>.Instance.HideInProgressDialog();

			// A claim counts as successful only when a response arrived and it reports success.
			bool success = claimedReward.response != null && claimedReward.response.success;

			if (success)
			{
				CurrencySpend reason = new CurrencySpend(CurrencySpend.Reason.ClaimBGReward);
				// Crystals are set from the balance the server returns. Gold and ironite are added
				// locally from the amounts in the combat record.
				PlayerDataManager.Instance.GetAccount().UpdateCrystalBalance(claimedReward.response.newBalance, reason);

				BattlegroundsPlayerCombatData combatInstance = PlayerDataManager.Instance.battlegrounds.GetPlayerCombatDataByInstanceId(this.battleHistory.Instance);
				GarleVel.Realm.Realm realm = PlayerDataManager.Instance.GetActiveRealm();
				
				realm.data.AddResource(ResourceCurrency.GOLD, combatInstance.RewardGold, reason);
				realm.data.AddResource(ResourceCurrency.IRONITE, combatInstance.RewardIronite, reason);
				// Marking the record CLAIMED makes the next Setup of this battle show the claimed
				// label with the button disabled.
				combatInstance.Status = BattlegroundsSlotData.SlotStatus.CLAIMED;

				SoundManager.PlaySoundAndForget("RV_Resource_Collection_Crystal");
				realm.MarkDirty(this, RealmChangedEventArgs.Priority.High);

				Dispatcher.FireEvent<BattlegroundsRewardEventArgs>(this, new BattlegroundsRewardEventArgs());

				Dispatcher.FireEvent<BGRewardClaimSuccessEventArgs>(this, new BGRewardClaimSuccessEventArgs(battleHistory.TileInstance));
				Dispatcher.FireEvent<ReadBGMessagesEventArgs>(this, ReadBGMessagesEventArgs.Default);
			}
			else
			{
				// On failure the button is enabled again so the player can retry. The coroutine
				// then waits until the error dialog is acknowledged.
				this.claimButton.isEnabled = true;
				UnityEngine.Debug.LogError("Could not claim reward: " + claimedReward.GetErrorMessage());

				Coroutine<bool> userActionResult = this.StartCoroutine<bool>(Singleton<ErrorSystemManager>.Instance.ShowAcknowledgementDialog(LanguageManager.TryAndGetLocString("errdialog.achieve.error.title", null), LanguageManager.TryAndGetLocString("errdialog.achieve.error.msg", null), LanguageManager.TryAndGetLocString("errdialog.achieve.error.button", null), true));
				yield return userActionResult.coroutine;
			}
		}
	}
}
