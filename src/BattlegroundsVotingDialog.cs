/*
 * Lets the player choose how many Battlegrounds votes to place on one map tile and sends them to
 * the server. SetData must be called before the dialog is used: it stores the tile, the voting
 * instance and the account, fills the description and hex icon, starts a once-a-second countdown
 * coroutine and subscribes to data updates. Cleanup cancels the coroutine and removes the
 * subscription; it runs on Cancel and before each rebuild. The add and remove buttons change
 * votesToCast within the account's vote total, and VoteOnTileAsync sends that count and then
 * updates the local data and fires events.
 */
using UnityEngine;
using Object=UnityEngine.Object;
using System.Collections;
using System;
using GarleVel;
using GarleVel.Utils;

public class BattlegroundsVotingDialog : HUDPrefabItem 
{
	public ELNERO_UILabel title;
	public GameObject hexIconParent;
	public ELNERO_UILabel description;

	public ELNERO_UILabel remainingTimeLabel;
	public ELNERO_UILabel remainingTimeAmountLabel;

	public ELNERO_UILabel votesToCastLabel;
	public ELNERO_UILabel availableVotesLabel;
	public ELNERO_UILabel votesHere;

	public ELNERO_UIButton addVoteButton;
	public ELNERO_UIButton removeVoteButton;
	public ELNERO_UIButton votingButton;

	public GameObject conqBonus;
	public ELNERO_UILabel conqBonusLabel;
	public ELNERO_UILabel conqBonusTime;

	/// <summary>
	/// Tile and voting instance given to SetData; every label and the vote request are built from
	/// these.
	/// </summary>
	private GameData.BattlegroundsTileInstance tileData;
	private GameData.BattlegroundsVotingData votingInstance;

	private GarleVel.Player.PlayerAccount playerAccount;

	private WaitForSeconds waitFor1Secs = new WaitForSeconds(1.0f);

	/// <summary>
	/// Votes the player has chosen but not yet sent; kept between 0 and the account's bgVotes by
	/// the add and remove handlers.
	/// </summary>
	private int votesToCast;
	/// <summary>
	/// Whole seconds until the voting instance resolves, as set by UpdateRemainingTimeLabel; the
	/// countdown loop stops once this reaches zero or below.
	/// </summary>
	private int remainingSeconds;
	private Coroutine<bool> remainingTimeCR;

	private GUIBGHexSprite mHexIcon;
	/// <summary>
	/// Fetched from ObjectManager on first use and parented under hexIconParent with its local
	/// transform reset; later reads return the same component.
	/// </summary>
	private GUIBGHexSprite hexIcon
	{
		get
		{
			if (mHexIcon == null)
			{
				mHexIcon = Singleton<ObjectManager>.Instance.GetObject("BattlegroundsHexSpriteCard").GetComponent<GUIBGHexSprite>();
				mHexIcon.transform.parent = hexIconParent.transform;
				mHexIcon.transform.LocalPRSReset();
			}
			return mHexIcon;
		}
	}

	/// <summary>
	/// Votes still free to pick: the account's bgVotes minus votesToCast, e.g. 5 - 2 = 3; it is 0
	/// before SetData has stored an account.
	/// </summary>
	private int availableVotes
	{
		get
		{
			if (playerAccount == null)
			{
				return 0;
			}
			return playerAccount.bgVotes - votesToCast;
		}
	}

	public override void Show()
	{
		Dispatcher.FireEvent<ScreenDisplayedEventArg>(this, new ScreenDisplayedEventArg(ScreenNames.BGVoteView));
		base.Show();
	}

	public void SetData(GameData.BattlegroundsTileInstance tileData, GameData.BattlegroundsVotingData votingInstance)
	{
		// Must be set first, because InitDescription and InitVoteCount both read playerAccount.
		playerAccount = PlayerDataManager.Instance.GetAccount();
		this.tileData = tileData;
		this.votingInstance = votingInstance;

		InitDescription();
		InitVoteCount();

		hexIcon.Reset();
		bool active = true;
		// A special tile first gets its special sprite, and the terrain setup then runs with
		// active false.
		if (tileData.special != GameData.BattlegroundsSpecialTile.NONE)
		{
			hexIcon.Setup(tileData.special);
			active = false;
		}
		hexIcon.Setup(tileData.terrain, tileData.owner, active, false);
		hexIcon.ShowBackground = true;

		UpdateControls();

		UpdateRemainingTimeLabel();
		// The label is filled right away so it is not blank during the first one-second wait.
		remainingTimeCR = Manager.StartCoroutine<bool>(UpdateRemainingTime());

		Dispatcher.Subscribe<BattlegroundsDataUpdateEventArgs>(DataUpdated);
	}

	private void InitVoteCount()
	{
		// Zeroing first makes availableVotes equal the account's full bgVotes, so the count starts
		// at 1 whenever at least one vote is free, otherwise at 0.
		votesToCast = 0;
		if (availableVotes > 0)
		{
			votesToCast = 1;
		}
	}

	private void InitDescription()
	{
		if (description == null)
		{
			return;
		}

		var formatString = LanguageManager.TryAndGetLocString("battlegrounds.voting.description", "{0} tile occupied by the {1}.\n{2} would need {3}% of the victory points to win.");
		var terrainString = GameData.BattlegroundsHelper.TerrainString(tileData.terrain);
		var tileFactionString = LanguageManager.GetFactionString(tileData.owner);
		var playerFactionString = LanguageManager.GetFactionString(playerAccount.bgFaction);
		var percentage = PlayerDataManager.Instance.battlegrounds.GetFactionWinPercentage(tileData, playerAccount.bgFaction);

		description.text = string.Format(formatString, terrainString, tileFactionString, playerFactionString, percentage);
		// The description is hidden when the win percentage is -1 or below.
		NGUITools.SetActive(description.gameObject, percentage > -1);

		if (tileData.ConquerorBonusExpiry > TimeSpan.Zero)
		{
			conqBonus.SetActive(true);
			conqBonusLabel.text = string.Format(LanguageManager.TryAndGetLocString("battlegrounds.tileDialog.conqBonusTimeleft.label", null), LanguageManager.GetFactionString(tileData.owner));
			// TotalSeconds is truncated toward zero, so 90.9 seconds shows as 90.
			int seconds = (int)tileData.ConquerorBonusExpiry.TotalSeconds;
			conqBonusTime.text = TimeUtils.TimeDurationToString(Mathf.Clamp(seconds, 0, seconds), " ");
		}
		else
		{
			conqBonus.SetActive(false);
		}
	}

	private void UpdateControls()
	{
		SetLabels(votingInstance.VotesAtTile(tileData), votingInstance.PercentOfVotesAtTile(tileData));

		votingButton.isEnabled = votesToCast > 0;

		addVoteButton.isEnabled = availableVotes > 0;
		// The add and remove buttons are both disabled and hidden when they cannot be used.
		addVoteButton.gameObject.SetActive(availableVotes > 0);
		removeVoteButton.isEnabled = votesToCast > 0;
		removeVoteButton.gameObject.SetActive(votesToCast > 0);
	}

	private void UpdateRemainingTimeLabel()
	{
		// Floor rounds down, so 90.7 seconds left gives 90; once ResolutionTime has passed the
		// value is zero or negative, which ends UpdateRemainingTime.
		remainingSeconds = (int)Math.Floor((votingInstance.ResolutionTime - DateTime.UtcNow).TotalSeconds);

		remainingTimeLabel.text = LanguageManager.TryAndGetLocString("battlegrounds.voting.remainingTime", "Remaining Time:");
		remainingTimeAmountLabel.text = TimeUtils.TimeDurationToString(remainingSeconds, " ");
	}

	// Controller event handlers
	private void DataUpdated(object sender, BattlegroundsDataUpdateEventArgs e)
	{
		// Only updates of type All, Voting or CombatAndVoting reach the rebuild below; other
		// update types are ignored.
		if (e.type == BattlegroundsDataUpdateEventArgs.UpdateType.All
			|| e.type == BattlegroundsDataUpdateEventArgs.UpdateType.Voting
			|| e.type == BattlegroundsDataUpdateEventArgs.UpdateType.CombatAndVoting)
		{
			GameData.BattlegroundsVotingData refreshedInstanceData = PlayerDataManager.Instance.battlegrounds.GetVotingByInstanceId(votingInstance.ID);
			if (refreshedInstanceData != null)
			{
				// The dialog is rebuilt only if the refreshed instance is still voting on this
				// tile; otherwise it keeps showing the old data.
				if (refreshedInstanceData.IsTileVoting(tileData))
				{
					// Cleanup comes before SetData, because SetData subscribes and starts the
					// countdown again.
					Cleanup();

					SetData(tileData, refreshedInstanceData);
				}
			}
		}
	}

	private void SetLabels(int votesOnTile, float percentOfTotalVote)
	{
		votesToCastLabel.text = votesToCast.ToString();

		var formatString = LanguageManager.TryAndGetLocString("battlegrounds.voting.availableVotes", "{0} Votes Remaining");
		availableVotesLabel.text = string.Format(formatString, availableVotes);

		var votesOnTileFormatString = LanguageManager.TryAndGetLocString("battlegrounds.voting.votesCast", "Current votes cast: {0}");
		votesHere.text = string.Format(votesOnTileFormatString, votesOnTile);
	}

	private IEnumerator UpdateRemainingTime()
	{
		// If the time is already up when the loop starts, it skips straight to the closed labels;
		// the cached one-second wait is reused on every pass.
		while (remainingSeconds > 0)
		{
			yield return waitFor1Secs;
			UpdateRemainingTimeLabel();
		}

		remainingTimeLabel.text = LanguageManager.TryAndGetLocString("battlegrounds.voting.expired", "Voting closed");
		remainingTimeAmountLabel.text = LanguageManager.TryAndGetLocString("time.none", "None");

		// The server should notice that the time is up and tell the client to update.
		votingButton.isEnabled = false;
	}

	private void Cleanup()
	{
		Dispatcher.Unsubscribe<BattlegroundsDataUpdateEventArgs>(DataUpdated);
		if (remainingTimeCR != null)
		{
			remainingTimeCR.Cancel();
			remainingTimeCR = null;
		}
	}

	public void CancelClicked()
	{
		Cleanup();

		WorldMapHUDManager worldMapManager = Manager.GetPanel(RealmViewHUDManager.Panels.WorldMap) as WorldMapHUDManager;
	    worldMapManager.CloseCurrentPanel();
	}

	public void AddVoteClicked()
	{
		if (availableVotes > 0)
		{
			votesToCast++;
		}
		UpdateControls();
	}

	public void RemoveVoteClicked()
	{
		if (votesToCast > 0)
		{
			votesToCast--;
		}
		UpdateControls();
	}

	public void VoteClicked()
	{
		StartCoroutine(VoteOnTileAsync());
	}

	private IEnumerator VoteOnTileAsync()
	{
		// The vote button is disabled before the request is sent, so it cannot be pressed again
		// while the request runs.
		votingButton.isEnabled = false;

		using (var report = new BattlegroundsVotingRequest(votesToCast, tileData, votingInstance))
		{
			report.SendToServer();

			// Checks once per frame until the request reports that it is complete.
			while (!report.IsComplete)
			{
				yield return null;
			}

			if (report.response == null || !report.response.success)
			{
				// When the error code is 701, the dialog is closed; the error log below runs on
				// every failure, including this one.
				if (report.error.errorCode == 701) // Voting no longer valid
				{
					Debug.LogWarning("Voting instance no longer valid");
					CancelClicked();
				}
				Debug.LogError("Voting failed: " + report.GetErrorMessage());
			}
			else
			{
				// In the votes update from the response, votesToCast still holds the count that
				// was sent.
				votingInstance.UpdateVotes(report.response);
				// Temp update the voter's account data. It will be fixed next login.
				PlayerDataManager.Instance.GetAccount().bgVotes -= votesToCast;
				int votesCast = votesToCast;
				// Runs after the bgVotes decrement, so the new count reflects what is left: with 5
				// votes and 3 cast, bgVotes becomes 2 and votesToCast resets to 1.
				InitVoteCount();
				UpdateControls();
				// SetData subscribed this dialog to this event type, so its own DataUpdated
				// handler also receives this Voting update.
				Dispatcher.FireEvent<BattlegroundsDataUpdateEventArgs>(this, new BattlegroundsDataUpdateEventArgs(BattlegroundsDataUpdateEventArgs.UpdateType.Voting));
				// Fired after InitVoteCount has reset votesToCast, so the count sent is the one
				// saved before the reset.
				Dispatcher.FireEvent<BGVotePlacedEventArgs>(this, new BGVotePlacedEventArgs(votesCast));
			}
		}
	}

}
