/*
 * Holds a player's account profile, built from a string-keyed dictionary and turned back into one
 * by Encode, plus CompletedAchievement, which records the earned and claimed levels of a single
 * achievement. The data constructor reads each known key and falls back to a default when a key is
 * absent. Most battleground values are properties over keys in the prefs and stats attribute maps,
 * so they are written out with those maps and need no fields of their own. Currency balances live
 * in one dictionary, and crystal updates also play a sound and fire a balance-change event through
 * Dispatcher.
 */
using UnityEngine;

using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;

using GarleVel.Utils;
using CodeStage.AntiCheat.ObscuredTypes;

using Debug = UnityEngine.Debug;

using GameData;

namespace GarleVel.Player {
	
	/// <summary>
	/// Fields are public and mutable; the data constructor fills them from the dictionary keys that
	/// Encode writes, so a key renamed in one place must be renamed in the other.
	/// </summary>
	public class PlayerAccount : DictionaryEncodable {
		public string id;
		public string name;
		public UserRole role;
		public string country;
		public string email;
		public string language;
		public int timezone;
		public string activeRealm;

		public PlayerStatus status = PlayerStatus.Unknown;

		public DateTime creationDate = DateTime.UtcNow;
		public DateTime lastSeenDate = DateTime.UtcNow;
		
		/// <summary>
		/// Identities are grouped per platform. The default constructor's dictionary uses the
		/// default comparer, while the data constructor swaps in one keyed by GamePlatformComparer
		/// when "identities" is present.
		/// </summary>
		public IDictionary<GamePlatform, List<PlayerIdentity>> identities = new Dictionary<GamePlatform, List<PlayerIdentity>> ();

		public AttributeMap prefs = new AttributeMap ();
		public AttributeMap stats = new AttributeMap();
		
		public Gender gender = Gender.None;
		
		
		public Dictionary<string,RealmIdentifier> realmIdentifiers = new Dictionary<string, RealmIdentifier> ();
		
		// All achievements that we've ever earned
		private Dictionary<string, CompletedAchievement> achievements = new Dictionary<string, CompletedAchievement> ();
		
		/// <summary>
		/// Entries missing from this map read as zero through GetCurrencyBalance and
		/// GetCrystalBalance.
		/// </summary>
		public IDictionary<ResourceCurrency, int> currencies = new Dictionary<ResourceCurrency, int> (ResourceCurrencyComparer.Comparer);
		
		/// <summary>
		/// Neither this list nor tags is part of the dictionary Encode returns; fulfillments are
		/// read only from the "fulfillments" key in the data constructor.
		/// </summary>
		private List<GameData.VirtualGoodFulfillment> pendingFulfillments = new List<GameData.VirtualGoodFulfillment> ();
		
		private IList<string> tags = new ELNERO_List<string>();
		
		/// <summary>
		/// Turns on change tracking for both attribute maps, which the data constructor also does
		/// after it may have replaced them.
		/// </summary>
		public PlayerAccount () {
			this.stats.trackingChanges = true;
			this.prefs.trackingChanges = true;
		}
		
		/// <summary>
		/// Builds the account from decoded data. Absent keys give defaults: role Player, gender
		/// None, timezone -8, status Unknown, and empty strings for the text fields.
		/// </summary>
		public PlayerAccount (IDictionary<string, object> data) {
			this.id = DataAccessHelper.GetString ("id", data);
			this.name = DataAccessHelper.GetString("name", data, string.Empty);
			// Falls back to "firstName" when "name" is missing or empty; Encode writes both keys.
			if(string.IsNullOrEmpty(this.name)) {
				this.name = DataAccessHelper.GetString("firstName", data, string.Empty);
			}
			
			this.status = DataAccessHelper.GetEnum<PlayerStatus>("status", data, PlayerStatus.Unknown);

			// A missing date passes -1 to the server-time conversion rather than keeping the field
			// initialiser's UtcNow.
			this.creationDate = ServerTime.ServerTimeToLocalTime( DataAccessHelper.GetLong("creationDate", data, -1));
			this.lastSeenDate = ServerTime.ServerTimeToLocalTime( DataAccessHelper.GetLong("lastSeenDate", data, -1));
			
			if(data.ContainsKey("identities")) {
				// The comparer-backed dictionary replaces the default one only when the data
				// carries identities; each parsed identity is appended to its platform's list.
				this.identities = new Dictionary<GamePlatform, List<PlayerIdentity>> (GamePlatformComparer.Comparer);
				var identitiesInData = PlayerIdentity.CreateFromArray(data["identities"] as List<object>);
				for(var i = 0; i < identitiesInData.Count; i++) {
					var id = identitiesInData[i];
					List<PlayerIdentity> list = null;
					if(!this.identities.TryGetValue(id.platform, out list)) {
						list = new List<PlayerIdentity>();
						this.identities[id.platform] = list;
					}
					list.Add(id);
				}
			} 
			
			if(data.ContainsKey("prefs")) {
				prefs = new AttributeMap(data["prefs"] as IDictionary<string,object>);
			}
			// Set after the possible replacement so a map loaded from data tracks changes just as
			// the default one does.
			prefs.trackingChanges = true;
			
			// Caches the battleground realm id so the bgRealmId getter does not read prefs; the
			// setter keeps cache and prefs in step.
			if(prefs != null && prefs.ContainsKey("bg.rId")) {
				this._bgRealmId = prefs.GetString("bg.rId");
			}

			if(data.ContainsKey("stats")) {
				stats = new AttributeMap( data["stats"] as IDictionary<string, object>);
			}
			stats.trackingChanges = true;
			
			this.role = DataAccessHelper.GetEnum<UserRole>("role",data, UserRole.Player);
			
			this.country = DataAccessHelper.GetString("country", data, string.Empty);
			this.gender = DataAccessHelper.GetEnum<Gender>("gender",data, Gender.None);
			this.email = DataAccessHelper.GetString("email", data, string.Empty);
			this.language = DataAccessHelper.GetString("language", data, string.Empty);
			this.timezone = DataAccessHelper.GetInt("timezone", data, -8);
			
			this.activeRealm = DataAccessHelper.GetString("activeRealm", data, null);
			if(data.ContainsKey("realms")) {
				var realms = RealmIdentifier.CreateFromArray(data["realms"] as List<object>);
				for(int i = 0; i < realms.Count; i++) {
					// Realms are keyed by id, so a duplicate id in the data keeps the later entry.
					this.realmIdentifiers[realms[i].id] = realms[i];
				}
			}
			
			if(data.ContainsKey("achievements")) {
				var achievementsInData = CompletedAchievement.CreateFromArray(data["achievements"] as List<object>);
				for(var i = 0; i < achievementsInData.Count; i++) {
					// Same last-one-wins rule for achievements keyed by achievementId.
					this.achievements[achievementsInData[i].achievementId] = achievementsInData[i];
				}
			}
			
			if (data.ContainsKey ("currency")) {
				var currencyInfo = data["currency"] as IDictionary<string, object>;
				foreach(var curr in currencyInfo.Keys) {
					try {
						// Currency names are matched case-insensitively; a name with no enum
						// member makes Enum.Parse throw, which is logged and only that entry is
						// skipped.
						var cur = (ResourceCurrency) Enum.Parse (typeof(ResourceCurrency), curr, true);
						this.currencies[cur] = DataAccessHelper.GetInt (curr, currencyInfo);
					} catch(Exception exp) {
						Debug.LogError ("Error loading currency "+exp.ToString());
					}
				}
			}
			
			if (data.ContainsKey ("fulfillments")) {
				List<object> fulfillmentProviders = data["fulfillments"] as List<object>;
				if (fulfillmentProviders != null) {
					for (int i = 0; i < fulfillmentProviders.Count; i++) {
						
						// Only entries that are exactly Dictionary<string, object> become
						// fulfillments; anything else is logged and dropped.
						var fulfillment = fulfillmentProviders[i] as Dictionary<string, object>;
						
						if (fulfillment != null) {
							var providerData = new VirtualGoodFulfillment (fulfillment);
							this.pendingFulfillments.Add (providerData);
						} else {
							Debug.LogError ("Not a valid fulfillment object data");
						}
					} 
				} else {
					Debug.Log ("Error loading fulfillment data");
				}
			}
			
			if(data.ContainsKey("tags")) {
				this.tags = DataAccessHelper.GetStringList("tags", data);
			}
		}
		
		public IList<string> Tags { get { return this.tags; } }
		
		private string _bgRealmId = string.Empty;		
		/// <summary>
		/// Writes to both the cached field and prefs under "bg.rId" so the value survives an Encode
		/// round trip.
		/// </summary>
		public string bgRealmId {
			get {
				return this._bgRealmId;
			}
			set {
				this._bgRealmId = value;
				this.prefs["bg.rId"] = value;				
			}
		}
		/// <summary>
		/// Stored as the enum's name string; reads NONE when the key is absent.
		/// </summary>
		public Faction bgFaction {
			get {
				if(this.prefs != null && this.prefs.ContainsKey("bg.faction")) {
					return this.prefs.getEnum<Faction>("bg.faction", Faction.NONE);
				}
				return Faction.NONE;
			}
			set {
				this.prefs["bg.faction"] = value.ToString();
			}
		}
		/// <summary>
		/// An unset rank reads as 1, not 0.
		/// </summary>
		public int bgRank {
			get {
				if(this.prefs != null && this.prefs.ContainsKey("bg.rank")) {
					return this.prefs.GetInt("bg.rank");
				}
				return 1;
			}
			set {
				this.prefs["bg.rank"] = value;
			}
		}
		/// <summary>
		/// The counters below live in stats rather than prefs and read 0 when unset.
		/// </summary>
		public int bgSwitchCount {
			get {				
				if(this.stats != null && this.stats.ContainsKey("bg.switch")) {
					return this.stats.GetInt("bg.switch");
				}
				return 0;
			}
			set {
				this.stats["bg.switch"] = value;
			}
		}
		public int bgPoints {
			get {				
				if(this.stats != null && this.stats.ContainsKey("bg.pts")) {
					return this.stats.GetInt("bg.pts");
				}
				return 0;
			}
			set {
				this.stats["bg.pts"] = value;
			}
		}
		public int bgWins {
			get {				
				if(this.stats != null && this.stats.ContainsKey("bg.win")) {
					return this.stats.GetInt("bg.win");
				}
				return 0;
			}
			set {
				this.stats["bg.win"] = value;
			}
		}
		public int bgLosses {
			get {				
				if(this.stats != null && this.stats.ContainsKey("bg.loss")) {
					return this.stats.GetInt("bg.loss");
				}
				return 0;
			}
			set {
				this.stats["bg.loss"] = value;
			}
		}
		
		/// <summary>
		/// Kept in the currency map, so it is encoded under "currency" as the BG_VOTES entry rather
		/// than in prefs or stats.
		/// </summary>
		public int bgVotes {
			get {
				return this.GetCurrencyBalance (ResourceCurrency.BG_VOTES);
			}
			set {
				this.currencies[ResourceCurrency.BG_VOTES] = value;
			}
		}
		
		public BattlegroundsDifficulty bgDifficulty {
			get {
				if(this.prefs != null && this.prefs.ContainsKey("bg.diff")) {
					return this.prefs.getEnum<BattlegroundsDifficulty>("bg.diff", BattlegroundsDifficulty.EASY);
				}
				return BattlegroundsDifficulty.EASY;
			}
			set {
				this.prefs["bg.diff"] = value.ToString();
			}
		}
		
		/// <summary>
		/// Stored as server milliseconds; when unset it reads DateTime.MinValue.
		/// </summary>
		public DateTime bgLastBattleTime {
			get {
				if(this.prefs != null && this.prefs.ContainsKey("bg.lastbattle.ts")) {
					return ServerTime.ServerTimeToLocalTime(this.prefs.GetLong("bg.lastbattle.ts"));
				}
				return DateTime.MinValue;
			}
			set {
				this.prefs["bg.lastbattle.ts"] = ServerTime.LocalTimeToServerMs (value);							
			}
		}
		
		/// <summary>
		/// With no recorded battle this subtracts DateTime.MinValue, giving a span of roughly two
		/// thousand years, so any "enough time has passed" check passes.
		/// </summary>
		public TimeSpan TimeSinceLastBGBattle {
			get {
				return DateTime.UtcNow - bgLastBattleTime;
			}
		}
		
		/// <summary>
		/// Returns a fresh list of realm ids on each call; changing it does not touch
		/// realmIdentifiers.
		/// </summary>
		public IList<string> PlayerRealmIds {
			get {
				var retVal = new List<string> ();;
				if (realmIdentifiers != null && realmIdentifiers.Count > 0) {
					retVal.AddRange (this.realmIdentifiers.Keys);
				}
				return retVal;
			}
		}
		
		/// <summary>
		/// Uses the ParseServerTime / ToServerMs pair, unlike bgLastBattleTime's
		/// ServerTimeToLocalTime / LocalTimeToServerMs pair; a value must be read with the pair
		/// that wrote it.
		/// </summary>
		public DateTime lastRequestUnitsTime {
			get {
				if(prefs != null && prefs.ContainsKey("g.lrq")) {
					return ServerTime.ParseServerTime(prefs.GetLong("g.lrq"));
				}
				return DateTime.MinValue;
			}
			set {
				this.prefs["g.lrq"] = ServerTime.ToServerMs(value);
			}
		}

		/// <summary>
		/// Returns the live list, so callers that change it change the account's pending
		/// fulfillments.
		/// </summary>
		public IList<GameData.VirtualGoodFulfillment> PendingFulfillments {
			get {
				return this.pendingFulfillments as IList<GameData.VirtualGoodFulfillment>;
			}
		}
		
		/// <summary>
		/// True when any pending fulfillment belongs to the given realm, compared by string
		/// equality.
		/// </summary>
		public bool HasPendingFulfillments(string realmId) {
			if (pendingFulfillments != null) {
				for(int i = 0; i < pendingFulfillments.Count; i++) {
					if(pendingFulfillments[i].realmId.Equals(realmId)) {
						return true;
					}
				}
			}
			return false;
		}
		
		/// <summary>
		/// Stores the caller's list itself, so later changes to that list show up here.
		/// </summary>
		public void SetPendingFulfillments(List<VirtualGoodFulfillment> fulfillments) {
			this.pendingFulfillments = fulfillments;
		}
		
		/// <summary>
		/// Produces the dictionary the data constructor reads. Identities are flattened across
		/// platforms into one list, and currencies are keyed by enum name so Enum.Parse can read
		/// them back.
		/// </summary>
		public IDictionary<string, object> Encode () {
			IDictionary<string, object> retVal = new Dictionary<string, object> ();
			
			retVal ["id"] = id;
			retVal ["firstName"] = name; // backwards compat
			retVal ["name"] = name;
			
			retVal ["status"] = this.status.ToString ();
			retVal ["creationDate"] = ServerTime.LocalTimeToServerMs (this.creationDate);
			retVal ["lastSeenDate"] = ServerTime.LocalTimeToServerMs (this.lastSeenDate);
			
			retVal ["role"] = this.role.ToString ();
			retVal ["country"] = this.country;
			retVal ["gender"] = this.gender.ToString ();
			retVal ["email"] = this.email;
			retVal ["language"] = this.language;
			retVal ["timezone"] = this.timezone;
			
			// A null or empty active realm is left out rather than written as null.
			if(!string.IsNullOrEmpty(activeRealm)) {
				retVal ["activeRealm"] = this.activeRealm;
			}
			
			var retIdentities = new List<IDictionary<string,object>>();
			foreach(var identitiesByPlatform in identities.Values) {
				for(var i = 0; i < identitiesByPlatform.Count; i++) {
					retIdentities.Add(identitiesByPlatform[i].Encode());
				}
			}
			retVal["identities"] = retIdentities;
			
			if(prefs != null) {
				retVal.Add("prefs", prefs.Encode());
			}
			
			if(stats != null) {
				retVal.Add("stats", stats.Encode());
			}
			
			if(achievements != null) {
				var encAchievements = new List<IDictionary<string, object>>(); 
				foreach(CompletedAchievement a in achievements.Values) {
					encAchievements.Add(a.Encode());
				}
				retVal["achievements"] = encAchievements;
			}
			
			if(currencies != null) {
				IDictionary<string, object> encCurrencies = new Dictionary<string, object> ();
				foreach (var currency in currencies.Keys) {
					encCurrencies[currency.ToString()] = currencies[currency];
				}
				retVal ["currency"] = encCurrencies;
			}
			
			return retVal;
		}
		
		public void DebugOut () {
			UnityEngine.Debug.Log ("Player Account: " + MiniJSON.Json.Serialize (this.Encode ()));
		}			
		
		/// <summary>
		/// True only when a record exists for the template id and the given level, 1 by default,
		/// has been earned.
		/// </summary>
		public bool HasAchievement(AchievementTemplate template, int level = 1) {
			CompletedAchievement record = null;
			bool retVal = false;
			if(achievements.TryGetValue(template.id, out record)) {
				if(record.HasEarnedLevel(level)) {
					retVal = true;
				}
			}
			return retVal;
		}
		
		public bool ClaimedAchievement(AchievementTemplate template, int level = 1) {
			CompletedAchievement record = null;
			return achievements.TryGetValue(template.id, out record) && record.HasClaimedReward(level);
		}
		
		/// <summary>
		/// Counts earned levels 1 to 3 across all records; a record with levels 1 and 2 earned adds
		/// 2, and any level above 3 is ignored.
		/// </summary>
		public int GetCompletedAchievementCount() {
			var count = 0;
			foreach(CompletedAchievement ca in achievements.Values) {
				for(var i = 1; i <= 3; i++) {
					if(ca.HasEarnedLevel(i)) {
						count += 1;
					}
				}
			}
			return count;
		}
		
		public int GetClaimedAchievementCount() {
			var count = 0;
			foreach(CompletedAchievement ca in achievements.Values) {
				for(var i = 1; i <= 3; i++) {
					if(ca.HasClaimedReward(i)) {
						count += 1;
					}
				}
			}
			return count;
		}
		
		/// <summary>
		/// Throws KeyNotFoundException when no record exists for the template, and MarkAsClaimed
		/// throws when the level is unearned or already claimed.
		/// </summary>
		public void SetClaimedAchievement(AchievementTemplate t, int level) {
			achievements[t.id].MarkAsClaimed(level);
		}

		public void AddCompletedAchievements(IList<EarnedAchievement> earnedAchievements) {
			var sortedAchievements = new List<EarnedAchievement> ();
			sortedAchievements.AddRange (earnedAchievements);
			sortedAchievements.Sort ();
			
			// Each earned entry creates its record when absent; EarnLevel leaves an existing
			// level's claimed flag unchanged.
			for (int i = 0; i < earnedAchievements.Count; i++) {
				var earnedA = earnedAchievements[i];
				CompletedAchievement record = null;
				if (!this.achievements.TryGetValue (earnedA.type.id, out record)) {
					record = new CompletedAchievement ();
					record.achievementId = earnedA.type.id;
					this.achievements[earnedA.type.id] = record;
				}
				record.EarnLevel (earnedA.level);
			}
		}
		
		/// <summary>
		/// A currency with no entry reads as 0.
		/// </summary>
		public int GetCurrencyBalance(ResourceCurrency currency) {
			int balance = 0;
			if(!currencies.TryGetValue(currency, out balance)) {
				return 0;
			}
			return balance;
		}
		public int GetCrystalBalance () {
			int balance = 0;
			if(!currencies.TryGetValue(ResourceCurrency.CRYSTAL, out balance)) {
				return 0;
			}
			return balance;
		}
		
		/// <summary>
		/// Reads the old balance before overwriting it so the event carries both values; e.g. going
		/// from 100 to 150 plays the collection sound and fires (CRYSTAL, 100, 150, reason), while
		/// a drop fires the event without the sound.
		/// </summary>
		public void UpdateCrystalBalance(int newBalance, 
			CurrencySpend reason = null) 
		{
			int crystalBalance = GetCrystalBalance();
			this.currencies[ResourceCurrency.CRYSTAL] = newBalance;
			
			if(newBalance > crystalBalance) {
				SoundManager.PlaySoundAndForget("RV_Resource_Collection_Crystal");		
			}
			
			// A missing reason is reported as CurrencySpend.Undefined.
			var reasonParam = reason != null ? reason : CurrencySpend.Undefined;
			Dispatcher.FireEvent<CurrencyBalanceChangeEventArg>(this,
				new CurrencyBalanceChangeEventArg(ResourceCurrency.CRYSTAL, 
					crystalBalance, 
					newBalance, 
					reasonParam));
		}
		
		/// <summary>
		/// Adds the change to a known realm's score and clamps below at 0: a score of 5 with a
		/// change of -8 gives -3, stored as 0. Unknown realm ids are ignored.
		/// </summary>
		public void UpdateRealmScore(string realmId, int scoreChange) {
			RealmIdentifier realmData = null;
			if (this.realmIdentifiers.TryGetValue(realmId, out realmData)) {
				if (realmData != null) {
					realmData.score = realmData.score + scoreChange;
					if (((int)realmData.score) < 0) {
						realmData.score = 0;
					}
				}
			}
		}
		
		public bool HasIdentity(PlayerIdentity identity) {
			return this.HasIdentity(identity.platform, identity.id);
		}
		
		public bool HasIdentity(GamePlatform platform) {
			return this.HasIdentity(platform, null);
		}
		
		/// <summary>
		/// A null or empty id matches any identity on the platform; otherwise ids are compared for
		/// equality. An empty platform list with an empty id falls into the loop and yields false.
		/// </summary>
		public bool HasIdentity(GamePlatform platform, string id) {
			List<PlayerIdentity> identitiesByPlatform = null;
			bool found = false;
			if(this.identities.TryGetValue(platform, out identitiesByPlatform)) {
				if(string.IsNullOrEmpty(id) && identitiesByPlatform.Count > 0) {
					found = true;
				}
				else {
					for(var i = 0; i < identitiesByPlatform.Count; i++) {
						var identity = identitiesByPlatform[i];
						if(identity.id.Equals(id)) {
							found = true;
							break;
						}
					}
				}
			}
			return found;
		}
		
		/// <summary>
		/// Appends without checking for duplicates; HasIdentity can be used first when that
		/// matters.
		/// </summary>
		public void AttachIdentity(PlayerIdentity identity) {
			List<PlayerIdentity> identitiesByPlatform = null;
			if(!identities.TryGetValue(identity.platform, out identitiesByPlatform)) {
				identitiesByPlatform = new List<PlayerIdentity>();
				identities[identity.platform] = identitiesByPlatform;
			}
			identitiesByPlatform.Add(identity);
		}
		
		/// <summary>
		/// Returns a new list, so adding to or removing from it does not change the account's
		/// records.
		/// </summary>
		public IList<CompletedAchievement> AllAchievements () {
			IList<CompletedAchievement> retVal = new ELNERO_List<CompletedAchievement>();
			foreach(CompletedAchievement a in this.achievements.Values) {
				retVal.Add(a);
			}
			return retVal;
		}
		
		/// <summary>
		/// Banned either by the permanent "banned.chat" flag or by an expiry that is still later
		/// than the server's current time.
		/// </summary>
		public bool IsBannedFromChat() {
			DateTime dateBannedUntil = GetChatBanExpiry ();
			return prefs.GetBool ("banned.chat", false) || dateBannedUntil > ServerTime.ServerNow;
		}
		
		/// <summary>
		/// A missing expiry reads as 0 before conversion.
		/// </summary>
		public DateTime GetChatBanExpiry () {
			return ServerTime.ServerTimeToLocalTime (prefs.GetLong ("banned.chat.expiry", 0));
		}
		
		/// <summary>
		/// Skips a fulfillment whose id matches one already pending, so repeated delivery of the
		/// same fulfillment is stored once.
		/// </summary>
		public void AddPendingFulfillment(VirtualGoodFulfillment fulfillment) {
			var shouldAdd = true;
			for (int i = 0; i < pendingFulfillments.Count; i++) {
				var existingFulfillment = pendingFulfillments[i];
				if (existingFulfillment.id == fulfillment.id) {
					shouldAdd = false;
					break;
				}
			}
			
			if (shouldAdd) {
				pendingFulfillments.Add (fulfillment);
			}
		}
		
		public bool HasTag(string tag) {
			return this.tags != null && this.tags.Contains(tag);
		}
		
		/// <summary>
		/// With no tags passed this returns true; HasAnyTag returns false for the same input.
		/// </summary>
		public bool HasAllTags(params string[] tags) {
			for(int i = 0, n = tags.Length; i < n; i++) {
				var tag = tags[i];
				if(!this.HasTag(tag)) {
					return false;
				}
			}
			return true;
		}
		
		public bool HasAnyTag(params string[] tags) {
			for(int i = 0, n = tags.Length; i < n; i++) {
				var tag = tags[i];
				if(this.HasTag(tag)) {
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Adds even when the tag is already present.
		/// </summary>
		public void AddTag(string tag) {
			this.tags.Add(tag);
		}
		
		/// <summary>
		/// An unseen store logs an error and reports the current server time instead of throwing.
		/// </summary>
		public DateTime GetStoreTimestamp(string storeId) {
			string storeStatKey = GetStoreStatKey(storeId);
			if(!this.stats.ContainsKey(storeStatKey)) {
				Debug.LogError("Timestamp not set for this store");
				return ServerTime.ServerNow;
			}
			
			long epoch = this.stats.GetLong(storeStatKey, -1);
			return ServerTime.ParseServerTime(epoch);
		}
		
		/// <summary>
		/// Builds the stats key for a store; for storeId "main" it is "st.main".
		/// </summary>
		public string GetStoreStatKey(string storeId) {
			return string.Format ("st.{0}", storeId);
		}
		
		public bool HasSeenStore(string storeId) {
			return this.stats.ContainsKey(GetStoreStatKey(storeId));
		}
		
		public void SetStoreTimestamp(string storeId, DateTime time) {
			string storeStatKey = GetStoreStatKey(storeId);
			this.stats[storeStatKey] = ServerTime.ToServerMs(time);
		}
	}
	
	/**
	 * To track what a player has earned/claimed
	 **/
	public class CompletedAchievement : DictionaryEncodable {
		/// <summary>
		/// Dictionary keys shared by the data constructor and Encode.
		/// </summary>
		private const string ID = "id";
		private const string LEVELS = "lvls";
		
		/// <summary>
		/// Identifies which achievement this record belongs to. The level map holds one entry per
		/// earned level, and its value tells whether that level's reward has been claimed.
		/// </summary>
		public string achievementId;
		
		/** Level->claimed **/
		private Dictionary<int, bool> levelClaimMap = new Dictionary<int, bool> ();
		
		public CompletedAchievement ()
		{
		}	
		
		public CompletedAchievement (IDictionary<string, object> data)
		{
			// The id is read as an integer and turned into its decimal string, and Encode writes
			// that string back under the same key.
			achievementId = string.Empty + DataAccessHelper.GetInt(ID, data);
			if (data.ContainsKey(LEVELS)) {
				var levelsInData = data[LEVELS] as IDictionary<string, object>;
				foreach(string lvlString in levelsInData.Keys) {
					// Level keys must parse as integers and values must be booleans; otherwise
					// int.Parse or the cast throws.
					var lvl = int.Parse(lvlString);
					levelClaimMap[lvl] = (bool)levelsInData[lvlString];
				}
			}
		}
		
		/// <summary>
		/// The "lvls" map is left out entirely when no level has been earned.
		/// </summary>
		public IDictionary<string, object> Encode () {
			IDictionary<string, object> retVal = new Dictionary<string, object> ();
			retVal [ID] = this.achievementId;
			
			if (this.levelClaimMap != null && this.levelClaimMap.Count > 0) {
				IDictionary<string, object> lvlIdentMap = new Dictionary<string, object> ();
				foreach (int level in this.levelClaimMap.Keys) {
					lvlIdentMap [level.ToString ()] = this.levelClaimMap [level];
				}
				retVal [LEVELS] = lvlIdentMap;
			}
			
			return retVal;
		}
		
		/// <summary>
		/// Each element is cast to IDictionary&lt;string, object&gt; by the foreach, which throws
		/// InvalidCastException on any other element type.
		/// </summary>
		public static IList<CompletedAchievement> CreateFromArray(List<object> data) {
			List<CompletedAchievement> retVal = new List<CompletedAchievement>();
			foreach(IDictionary<string, object> rd in data) {
				retVal.Add(new CompletedAchievement(rd));
			}
			return retVal;
		}
		
		/// <summary>
		/// A level counts as earned once it has an entry, whether claimed or not.
		/// </summary>
		public bool HasEarnedLevel(int level) {
			return levelClaimMap.ContainsKey(level);
		}

		/// <summary>
		/// Levels come in the dictionary's enumeration order, not sorted.
		/// </summary>
		public int[] EarnedLevels() {
			if(levelClaimMap.Count > 0) {
				var earnedLevels = new int[levelClaimMap.Count];
				var i = 0;
				foreach(var l in levelClaimMap.Keys) {
					earnedLevels[i] = l;
					i += 1;
				}
				
				return earnedLevels;
			}
			return new int[0];
		}
		
		public bool HasClaimedReward(int level) {
			return this.HasEarnedLevel(level) && this.levelClaimMap[level];
		}
		 
		/// <summary>
		/// Marks an earned, unclaimed level as claimed. Claiming twice or claiming an unearned
		/// level throws ArgumentException.
		/// </summary>
		public void MarkAsClaimed(int level) {
			if(this.HasEarnedLevel(level)) {
				if(this.HasClaimedReward(level)) {
					throw new System.ArgumentException("Level "+level+" of this achievement has already been claimed");
				}
				this.levelClaimMap[level] = true;
				return;
			} else {
				throw new System.ArgumentException("Level "+level+" of this achievement has not been earned");
			}
		}

		/// <summary>
		/// Records the level as earned and unclaimed; calling it again for the same level keeps an
		/// existing claim.
		/// </summary>
		public void EarnLevel(int level) {
			if(!this.HasEarnedLevel(level)) {
				this.levelClaimMap[level] = false;
			}
		}
	}
}
