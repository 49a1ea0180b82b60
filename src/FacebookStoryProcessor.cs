/*
 * Offers players a one-time Facebook feed share when they reach certain milestones in a realm.
 * Start subscribes handlers to game events through Dispatcher. Each handler picks a matching story
 * from FacebookManager's configured list, keeps it as the pending story and calls PromptToShare.
 * PromptToShare goes on only in the base-building state, with no FUXManager present and the
 * story's bit not yet seen. It then runs a confirm-dialog coroutine that posts through FB.Feed
 * when the player says yes and records the bit in the active realm's stats.
 */
using GameData;
using System;
using System.Collections;
using System.Collections.Generic;
using GarleVel.Realm;
using UnityEngine;

public class FacebookStoryProcessor
{
	/// <summary>
	/// Each value is a single bit, because all the seen stories of a realm are stored together as
	/// one int bitmask under STORY_STAT_KEY.
	/// </summary>
	[Flags]
	public enum StoryFlags
	{
		None								= 0,
		MonsterUnitUnlocked					= 0x01,
		WonSecondQuest						= 0x02,
		WonFirstPvpBattle					= 0x04,
		WonFirstBattlegroundsBattle			= 0x08,
		WonBGResourceTile					= 0x10,
		WonBGSummonGateTile					= 0x20,
		WonBGCapitalCityTile				= 0x40,
		BuiltMagicBuilding					= 0x80
	};

	// keep this and the ui translation files up to date
	[Serializable]
	public class FBStoryImageURL
	{
		/// <summary>
		/// Joined under the CDN host and IMAGE_DIR by GetImageURL.
		/// </summary>
		public string filename;
		/// <summary>
		/// ALL makes this image usable for every faction.
		/// </summary>
		public GameData.Faction faction = GameData.Faction.ALL;
	}

	// keep this and the ui translation files up to date
	[Serializable]
	public class FacebookFeedStory
	{
		public string linkNameLocKey;
		public string linkDescriptionLocKey;
		public string linkCaptionLocKey;
		/// <summary>
		/// Used both as the lookup key for GetStory and as the bit recorded once the story has been
		/// offered.
		/// </summary>
		public StoryFlags flag;
		public string linkURL;
		public List<FBStoryImageURL> imageFileNames;
		public string insightReference;
		/// <summary>
		/// GetStory accepts this story when this equals the requested faction or is ALL.
		/// </summary>
		public GameData.Faction triggerForFaction = GameData.Faction.ALL;

		public string GetLinkName()
		{
			return Localization.Get(linkNameLocKey);
		}

		public string GetLinkURL()
		{
			// Falls back in order: the story's own URL, then the FacebookManager default, then a
			// fixed store address.
			string url = linkURL;
			if(string.IsNullOrEmpty(url)){
				url = Singleton<FacebookManager>.Instance.FacebookStories.defaultLinkURL;
			}
			if(string.IsNullOrEmpty(url)){
				url = "https://itunes.apple.com/ca/app/tiny-realms/idYOUR_APP_ID";
			}

			return url;
		}

		/// <summary>
		/// uses formatization to add faction name into string (Feeling heroic as a {0}?).*/
		/// </summary>
		public string GetLinkDescription()
		{
			// The localized text is used as a format string, and {0} is replaced with the name of
			// the active realm's faction.
			return string.Format(Localization.Get(linkDescriptionLocKey), LanguageManager.GetFactionString(PlayerDataManager.Instance.GetActiveRealm().faction));
		}

		public string GetLinkCaption()
		{
			return string.Format(Localization.Get(linkCaptionLocKey), LanguageManager.GetFactionString(PlayerDataManager.Instance.GetActiveRealm().faction));
		}

		public string GetImageURL()
		{
			string filename = null;
			// The loop scans every entry and the last match wins. For a Humans realm, [ALL:a.png,
			// HUMANS:h.png] yields h.png, while a Dwarves realm gets a.png.
			for(int i=0; i < imageFileNames.Count; i++){
				if(imageFileNames[i].faction == GameData.Faction.ALL || imageFileNames[i].faction == PlayerDataManager.Instance.GetActiveRealm().faction){
					filename = imageFileNames[i].filename;
				}
			}
			
			// Used when no entry matches or the matching filename is empty.
			if(string.IsNullOrEmpty(filename)){
				filename = Singleton<FacebookManager>.Instance.FacebookStories.defaultImageFilename;
			}
			
			// With CDNHost "host" and filename "x.png" this gives "host/share-thumbs/x.png".
			return string.Format("{0}/{1}/{2}", GameConfig.CDNHost, IMAGE_DIR, filename);
		}

		public string GetActionButtonName()
		{
			return Localization.Get(Singleton<FacebookManager>.Instance.FacebookStories.actionLinkNameLocKey);
		}
		
		public string GetReferenceParam()
		{
			const int MAX_REF_LENGTH = 15; // note, cannot contain spaces.
			// A 20-character reference is cut to its first 15 characters and a warning is logged.
			if(insightReference.Length > MAX_REF_LENGTH){
				Debug.LogWarning("Insight ref must be " + MAX_REF_LENGTH + " characers or less. Truncating.");
				return insightReference.Substring(0, MAX_REF_LENGTH);
			}

			return insightReference;
		}
	};
	
	/// <summary>
	/// The bits are stored in realm stats under this key. Renaming it would lose the recorded bits,
	/// so stories already offered would be offered again.
	/// </summary>
	private const string STORY_STAT_KEY = "fb.storyFlags"; // do not change.

	private const string IMAGE_DIR = "share-thumbs";

	/// <summary>
	/// Lets Stop unsubscribe only after Start has subscribed.
	/// </summary>
	private bool hasStarted;

	/// <summary>
	/// Set by the event handlers and read by PromptToShare. A story that cannot be offered yet
	/// stays here, so a later scene transition can offer it. It is cleared by the confirm coroutine
	/// or by a realm switch.
	/// </summary>
	private FacebookFeedStory facebookFeedStory;

	/// <summary>
	/// The quest id of the second quest for each faction, compared against the id in BattleEnded. A
	/// faction not listed here never triggers WonSecondQuest.
	/// </summary>
	private IDictionary<GameData.Faction, string> secondQuestIds = new Dictionary<GameData.Faction, string>()
	{
		{ GameData.Faction.DWARVES, "NODEv2_1" },
		{ GameData.Faction.HUMANS, "NODEv2_51" },
		{ GameData.Faction.TEGU, "NODEv2_101" }
	};

	public void Start()
	{
		Dispatcher.Subscribe<SceneChangeEventArg>(this.OnSceneTransition);
		Dispatcher.Subscribe<UnitUnlockedEventArgs>(this.UnitUnlocked);
		Dispatcher.Subscribe<BattleEndedEventArgs>(this.BattleEnded);
		Dispatcher.Subscribe<RealmSwitchEventArgs>(this.RealmSwitched);
		Dispatcher.Subscribe<BGRewardClaimSuccessEventArgs>(this.BattlegroundsRewardClaimed);
		Dispatcher.Subscribe<BuildingConstructionCompleteEventArgs>(this.BuildingConstructed);

		this.hasStarted = true;
	}

	public void Stop()
	{
		if (!this.hasStarted)
		{
			return;
		}

		Dispatcher.Unsubscribe<SceneChangeEventArg>(this.OnSceneTransition);
		Dispatcher.Unsubscribe<UnitUnlockedEventArgs>(this.UnitUnlocked);
		Dispatcher.Unsubscribe<BattleEndedEventArgs>(this.BattleEnded);
		Dispatcher.Unsubscribe<RealmSwitchEventArgs>(this.RealmSwitched);
		Dispatcher.Unsubscribe<BGRewardClaimSuccessEventArgs>(this.BattlegroundsRewardClaimed);
		Dispatcher.Unsubscribe<BuildingConstructionCompleteEventArgs>(this.BuildingConstructed);
	}

	public FacebookFeedStory GetStory(StoryFlags mask, GameData.Faction faction = GameData.Faction.ALL)
	{
		// Returns the first match, or null when none matches; a null story makes PromptToShare
		// return early. With the default faction ALL, only stories whose triggerForFaction is ALL
		// match.
		return Singleton<FacebookManager>.Instance.FacebookStories.stories.Find( (FacebookStoryProcessor.FacebookFeedStory s)=>{ return s.flag == mask && (s.triggerForFaction == faction || s.triggerForFaction == GameData.Faction.ALL); } );
	}
	
	public bool HasSeenPrompt(FacebookFeedStory story)
	{
		return HasSeenPrompt(story.flag);
	}

	public bool HasSeenPrompt(StoryFlags mask)
	{
		// A zero mask is only logged: (seen & 0) == 0 is always true, so a story with no flag
		// always counts as seen.
		if(mask == 0)
		{
			Debug.LogWarning("Story Mask not set");
		}

		RealmInstance realmData = PlayerDataManager.Instance.GetActiveRealm().data;
		int seenStories = realmData.stats.GetInt(STORY_STAT_KEY, 0);
		// With seen = 0x05 (monster and PvP), mask 0x04 returns true and mask 0x02 returns false.
		return (seenStories & (int)mask) == (int)mask;
	}

	private void SetFlagEnabled(FacebookFeedStory story)
	{
		GarleVel.Realm.Realm activeRealm = PlayerDataManager.Instance.GetActiveRealm();
		int seenStories = activeRealm.data.stats.GetInt(STORY_STAT_KEY, 0);
		// OR adds this story's bit and keeps the bits set earlier, and then the realm is marked
		// dirty.
		activeRealm.data.stats[STORY_STAT_KEY] = seenStories | (int)story.flag;
		activeRealm.MarkDirty(this);
	}
	
	private void PromptToShare()
	{
		// Outside the base-building state the story stays pending, to be retried on the next scene
		// transition.
		if (!Singleton<GameManager>.Exists() || (Singleton<GameManager>.Instance.CurrentState != GameStates.tilemap_base_building))
		{
			return;
		}
		
		// No prompt is shown while a FUXManager exists.
		if (Singleton<FUXManager>.Exists())
		{
			return;
		}

		if(facebookFeedStory == null){
			return;
		}
		
		if (HasSeenPrompt(facebookFeedStory))
		{
			return;
		}
		
		// The coroutine posts and flags the story passed in, even if the field changes while the
		// dialog is open.
		Singleton<GameManager>.Instance.StartCoroutine<bool>(this.ConfirmFBSharePrompt(facebookFeedStory));
	}

	/// <summary>
	/// Makes sure player wants to share story via facebook.
	/// </summary>
	private IEnumerator ConfirmFBSharePrompt(FacebookFeedStory story)
	{
		// The final yielded value is true only when the player chose yes.
		bool returnValue = false;
		
		string titleText = Localization.Get("facebook.shareconfirmtitle");
		string bodyText = Localization.Get("facebook.shareconfirmmsg");

		var areYouSure = Singleton<GameManager>.Instance.StartCoroutine<PopUpDialogBox.Button>(Singleton<DialogManager>.Instance.WaitForDialog(titleText, bodyText, Localization.Get("popup.yes"), Localization.Get("popup.no")));
		// Waits for the dialog to close; areYouSure.Value then holds the pressed button.
		yield return areYouSure.coroutine;

		// Button1 is the "yes" button, since it is the first label passed to WaitForDialog.
		if(areYouSure.Value == PopUpDialogBox.Button.Button1){
			string linkURL = story.GetLinkURL();
			string referenceParam = story.GetLinkURL();
			FB.Feed(string.Empty, linkURL,
			                story.GetLinkName(),
			                story.GetLinkCaption(),
			                story.GetLinkDescription(),
			                story.GetImageURL(),
			                string.Empty,
			                story.GetActionButtonName(),
			                referenceParam,
			                story.GetReferenceParam(),
					null,
					null);
			returnValue = true;
		}

		// The seen bit is set whether the player chose yes or no, so each milestone is offered
		// once per realm; the pending story is then cleared unless a newer one took its place.
		SetFlagEnabled(story);
		if(facebookFeedStory == story){
			facebookFeedStory = null;
		}

		yield return returnValue;
	}

	private void OnSceneTransition(object sender, SceneChangeEventArg args)
	{
		// Retries any pending story on each scene change, for example on return to the
		// base-building scene.
		PromptToShare();
	}

	private void UnitUnlocked(object sender, UnitUnlockedEventArgs args)
	{
		UnitTemplate template = args.unit;
		
		// Only units tagged "monster" lead to a story.
		if(!template.HasTag("monster"))
		{
			return;
		}
		
		// The active realm's faction is passed so that a faction-specific story can match.
		facebookFeedStory = GetStory(StoryFlags.MonsterUnitUnlocked, PlayerDataManager.Instance.GetActiveRealm().faction);
		PromptToShare();
	}
	
	private void BattleEnded(object sender, BattleEndedEventArgs args)
	{
		if(Singleton<FUXManager>.Exists()){
			return; // don't prompt after FUX battle
		}
		
		// Losses return early and leave any earlier pending story in place.
		if (!args.win)
		{
			return;
		}
		
		if (args.isQuestBattle)
		{
			GarleVel.Realm.Realm realm = PlayerDataManager.Instance.GetActiveRealm();
			// ContainsKey is checked first so that factions missing from the table are skipped
			// rather than throwing. A win on another quest leaves the pending story unchanged.
			if(secondQuestIds.ContainsKey(realm.faction) && args.questInfo.QuestId == secondQuestIds[realm.faction]){
				// No faction is passed, so only stories set for ALL factions match.
				facebookFeedStory = GetStory(StoryFlags.WonSecondQuest);
			}
		}
		else if(args.isBattlegroundsBattle)
		{
			facebookFeedStory = GetStory(StoryFlags.WonFirstBattlegroundsBattle); // HasSeenPrompt checks if not already shown.
		}
		else
		{
			// Any win that is neither a quest battle nor a battlegrounds battle counts as PvP.
			// After the first offer, the seen bit stops any further prompts.
			facebookFeedStory = GetStory(StoryFlags.WonFirstPvpBattle);
		}
		
		PromptToShare();
	}
	
	private void RealmSwitched(object sender, RealmSwitchEventArgs args)
	{
		// Seen bits are stored per realm, so a story pending from the previous realm is dropped.
		facebookFeedStory = null;
	}
	
	private void BattlegroundsRewardClaimed(object sender, BGRewardClaimSuccessEventArgs args)
	{
		// Tile types are checked in the order capital city, summon gate, loot. The first type that
		// is unseen and matches is chosen, so a single claim offers at most one story. If none
		// applies, the pending story is left unchanged.
		if(!HasSeenPrompt(StoryFlags.WonBGCapitalCityTile) && args.instance.IsSpecial(BattlegroundsSpecialTile.HOME_3))
		{
			facebookFeedStory = GetStory(StoryFlags.WonBGCapitalCityTile);
		}
		else if(!HasSeenPrompt(StoryFlags.WonBGSummonGateTile) && args.instance.IsSpecial(BattlegroundsSpecialTile.SUMMON_GATE))
		{
			facebookFeedStory = GetStory(StoryFlags.WonBGSummonGateTile);
		}
		else if(!HasSeenPrompt(StoryFlags.WonBGResourceTile) && args.instance.IsSpecial(BattlegroundsSpecialTile.LOOT))
		{
			facebookFeedStory = GetStory(StoryFlags.WonBGResourceTile);
		}
		
		PromptToShare();
	}
	
	private void BuildingConstructed(object sender, BuildingConstructionCompleteEventArgs args)
	{
		if(args.bldg.template.HasTag("magic_building"))
		{
			// The building template's faction is passed here, not the realm's.
			facebookFeedStory = GetStory(StoryFlags.BuiltMagicBuilding, args.bldg.template.faction);
			PromptToShare();
		}
	}
}
