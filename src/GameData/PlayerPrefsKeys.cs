/*
 * Names the local-storage keys the game reads and writes through Unity's PlayerPrefs, and supplies
 * typed read and write helpers around them. Fixed keys are string constants. Keys that vary by
 * realm or level come from format patterns that small builder methods fill in. The static
 * constructor gathers some constants into two arrays so callers can treat them as groups. The
 * Get...WithDefault readers check HasKey first, so a missing key yields the caller's default. The
 * list helpers store a list as one string (JSON for strings, comma-separated text for ints), and
 * the matching readers parse it back.
 */
using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

namespace GameData
{
    public static class PlayerPrefsKeys
    {
        public const string ACTIVE_REALM = "ActiveRealm";
        public const string SHOWN_LOCATION_PROMPT = "ShownLocationPrompt";
        public const string LOC_SERVICES_PERMISSIONS_ENABLED = "loc_permissions_enabled";
        public const string DEFAULT_LANGUAGE = "cws_defaultLanguage";
        public const string PLAY_MUSIC = "PlayMusic";
        public const string PLAY_SOUNDS = "PlaySounds";
        public const string CONNECT_FACEBOOK = "ConnectFacebook";
        public const string PLAYER_LASTBATTLEFILTER_HUMAN = "lastbattlefilter_human";
        public const string PLAYER_LASTBATTLEFILTER_DWARF = "lastbattlefilter_dwarf";
        public const string PLAYER_LASTBATTLEFILTER_TEGU = "lastbattlefilter_tegu";
        public const string LAST_BATTLE_ID = "last_battle_id";
        public const string DISABLE_GAME_CENTER = "gc_disabled";
        public const string WRONG_GAME_CENTER_WARNED = "gc_warn_wrong_account_shown";

        public const string FUX_SECTIONINDEX = "fux_sectionindex";
        public const string FUX_FACTION = "fux_faction";
        public const string FUX_ISCOMPLETE = "fux_iscomplete";
        public const string FUX_PLAYERNAMENEEDSSERVERSYNC = "fux_playernameneedsserversync";
        public const string FUX_PLAYERNAME = "fux_playername";

        public const string FACEBOOK_CONNECTED = "fb_connected";
        public const string FACEBOOK_USER_DATA = "fb_userdata";
        public const string FACEBOOK_FRIEND_DATA = "fb_friends";
        public const string FACEBOOK_LASTDATALOAD = "fb_lastdataload";
        public const string FACEBOOK_INSTALL_TRACKED = "fb_install_tracked";

        // Game Center
        public const string GAMECENTER_FRIEND_DATA = "gc_friends";
        public const string GAMECENTER_LASTDATALOAD = "gc_lastdataload";

        // OLD-1504: Protection Timer visible to Attacker
        public const string BOTREALMID_PROTECTION_PREFIX = "BRID_PROTECTION_";
        // OLD-1373: Player Revenge Bonus
        public const string PLAYERREVENGE_PREFIX = "PLAYERREVENGE_";

        // User account keys, but not actually PlayerPrefs
        public const string CURRENT_GAME_CONTENT_VERSION = "CurGameContentVersion";
        public const string CURRENT_QUEST_MAP_VERSION = "CurQuestMapVersion";

        public const string LOCAL_INBOX = "LocalInbox";
        public const string BATTLEGROUNDS_INBOX = "BattlegroundsInbox";
        public const string LOCAL_BG = "LocalBG";

        // Clan chat
        public const string LAST_CHAT_TAB = "lastChatTab";

        // Sales
        public const string BUILD_WORKSHOPS_EVENT_FIRED = "LocalMessages.BuildWorkshopsEventFired";
        public const string UPGRADE_STRONGHOLD_EVENT_FIRED = "LocalMessages.UpgradeStrongholdEventFired";
        public const string BUILD_HEALING_EVENT_FIRED = "LocalMessages.BuildHealingBuildingEventFired";
        public const string BUY_WORKSHOP_POPUP_REQUIRED_WORKER_REQUESTS = "buyWorkshopPopup.requiredWorkerRequests";
        public const string BUY_WORKSHOP_POPUP_TIMES_SHOWN = "buyWorkshopPopup.shownCount";

        // BATTLEGROUNDS
        public const string BATTLEGROUNDS_RULES = "BattlegroundsRules";
        public const string BG_BATTLE_LAST_CHECKED = "bg.battle_last_checked";
        public const string BG_MESSAGES_LAST_CHECKED = "bg.messages_last_checked";
        public const string BG_MESSAGES_SENT = "bg.messages_sent";
        public const string BG_DOUBLEPOINTS_SET = "bg.doublepoints_set";

        public const string TAUNT_SEND_TUTORIAL_COMPLETE = "taunt.sendTutorialComplete";
        public const string TAUNT_RECEIVE_TUTORIAL_COMPLETE = "taunt.receiveTutorialComplete";

        public const string SPEED_BONUS_INTRO_SHOWN = "speedBonusIntro.shown";
        public const string SPEED_BONUS_WIN_SHOWN = "speedBonusWin.shown";

        public const string LOCAL_NOTIFICATION_IDS = "notificationIdList";

        // SALES POPUPS
        public const string SALE_POPUP_LAST_SEEN = "salePopup.lastSeenTime";
        public const string BGEVENT_POPUP_LAST_SEEN = "BGEvent.lastSeenTime";

        // Halfling TH2 Popup
        private const string HALFLING_POPUP_SHOWN_FORMAT = "halflingPopup.shown.level{0}";

        // Battlegrounds Tutorial flags
        public const string BG_TUTORIAL_SEEN = "bg.help.learn_the_basics";
        public const string BG_CENTRAL_SEEN = "bg.help.battle_central_visited";
        public const string BG_LEADERBOARD_SEEN = "bg.help.leaderboard_visited";
        public const string BG_TILES_SEEN = "bg.help.tile_types_visited";

        /// <summary>
        /// Format pattern with the realm id in slot {0}; it becomes a usable key only after
        /// InboxOffenseLastCheckedKey fills it in.
        /// </summary>
        private const string INBOX_OFFENSE_LAST_CHECKED = "inbox.{0}.offense_last_checked";
        private const string INBOX_DEFENSE_LAST_CHECKED = "inbox.{0}.defense_last_checked";
        public const string INBOX_MESSAGES_LAST_CHECKED = "inbox.messages_last_checked";
        /// <summary>
        /// Although public, this is still a pattern with a {0} slot, so it gives a per-realm key
        /// only after InboxRewardsLastCheckedKey fills it in.
        /// </summary>
        public const string INBOX_REWARDS_LAST_CHECKED = "inbox.{0}.rewards_last_checked";
        public const string INBOX_PLAYER_MSGS_LAST_CHECKED = "inbox.player_msgs_last_checked";

        /// <summary>
        /// Holds 24 of the constants above, not every one; BATTLEGROUNDS_RULES,
        /// LOC_SERVICES_PERMISSIONS_ENABLED and the inbox keys, for example, are absent.
        /// </summary>
        public static readonly string[] AllKeys;
        /// <summary>
        /// Holds the four BG_*_SEEN help flags in one array.
        /// </summary>
        public static readonly string[] AllBGTutorialKeys;

        /// <summary>
        /// Runs once before the class is first used; the readonly fields stop the arrays from being
        /// replaced, but their elements can still be overwritten.
        /// </summary>
        static PlayerPrefsKeys()
        {
            AllKeys = new string[]
            {
         ACTIVE_REALM,
         SHOWN_LOCATION_PROMPT,
         DEFAULT_LANGUAGE,
         PLAY_MUSIC,
         PLAY_SOUNDS,
         CONNECT_FACEBOOK,
         PLAYER_LASTBATTLEFILTER_HUMAN,
         PLAYER_LASTBATTLEFILTER_DWARF,
         PLAYER_LASTBATTLEFILTER_TEGU,
         LAST_BATTLE_ID,
         DISABLE_GAME_CENTER,
         WRONG_GAME_CENTER_WARNED,
         FUX_SECTIONINDEX,
         FUX_FACTION,
         FUX_ISCOMPLETE,
         FUX_PLAYERNAMENEEDSSERVERSYNC,
         FUX_PLAYERNAME,
         FACEBOOK_CONNECTED,
         FACEBOOK_USER_DATA,
         FACEBOOK_FRIEND_DATA,
         FACEBOOK_LASTDATALOAD,
         FACEBOOK_INSTALL_TRACKED,

         CURRENT_GAME_CONTENT_VERSION,
         BG_DOUBLEPOINTS_SET
            };

            AllBGTutorialKeys = new string[]
            {
                BG_TUTORIAL_SEEN,
                BG_CENTRAL_SEEN,
                BG_LEADERBOARD_SEEN,
                BG_TILES_SEEN
            };
        }

        /// <summary>
        /// Fills the level into the private pattern, so each stronghold level gets its own flag;
        /// level 3 gives "halflingPopup.shown.level3".
        /// </summary>
        public static string HalflingPopupShownKey(int strongholdLevel)
        {
            return string.Format(HALFLING_POPUP_SHOWN_FORMAT, strongholdLevel);
        }

        /// <summary>
        /// Builds a per-realm key: realmId "r7" gives "inbox.r7.offense_last_checked", and a null
        /// realmId formats as an empty slot, giving "inbox..offense_last_checked".
        /// </summary>
        public static string InboxOffenseLastCheckedKey(string realmId)
        {
            return string.Format(INBOX_OFFENSE_LAST_CHECKED, realmId);
        }

        /// <summary>
        /// Same shape as the offense key, with "defense" in place of "offense".
        /// </summary>
        public static string InboxDefenseLastCheckedKey(string realmId)
        {
            return string.Format(INBOX_DEFENSE_LAST_CHECKED, realmId);
        }

        /// <summary>
        /// Same shape again; realmId "r7" gives "inbox.r7.rewards_last_checked".
        /// </summary>
        public static string InboxRewardsLastCheckedKey(string realmId)
        {
            return string.Format(INBOX_REWARDS_LAST_CHECKED, realmId);
        }

        /// <summary>
        /// The HasKey check is what tells a stored 0 apart from a missing key, since
        /// PlayerPrefs.GetInt on its own returns 0 for both; only a missing key yields
        /// defaultValue.
        /// </summary>
        public static int GetIntWithDefault(string key, int defaultValue)
        {
            var val = defaultValue;
            if (PlayerPrefs.HasKey(key)) {
                val = PlayerPrefs.GetInt(key);
            }

            return val;
        }

        /// <summary>
        /// Works like GetIntWithDefault for floats: a missing key returns defaultValue, while a
        /// stored 0f is returned as 0f.
        /// </summary>
        public static float GetFloatWithDefault(string key, float defaultValue)
        {
            var val = defaultValue;
            if (PlayerPrefs.HasKey(key)) {
                val = PlayerPrefs.GetFloat(key);
            }

            return val;
        }

        /// <summary>
        /// Works the same for strings; a stored empty string is returned as is and is not replaced
        /// by defaultValue.
        /// </summary>
        public static string GetStringWithDefault(string key, string defaultValue)
        {
            var val = defaultValue;
            if (UnityEngine.PlayerPrefs.HasKey(key)) {
                val = UnityEngine.PlayerPrefs.GetString(key);
            }

            return val;
        }

        /// <summary>
        /// Reads the value written by StoreStringList. When the key is missing, the caller's own
        /// defaultList object is returned rather than a copy, so changing the result changes that
        /// list.
        /// </summary>
        public static List<string> GetStringListWithDefault(string key, List<string> defaultList)
        {
            var val = defaultList;
            if (PlayerPrefs.HasKey(key)) {
                val = new List<string>();
                // The stored text must parse to a JSON array, and each element is cast to string,
                // so a number or nested value in the array throws InvalidCastException.
                var jsonList = (List<object>)Json.Deserialize(PlayerPrefs.GetString(key));

                for (var i = 0; i < jsonList.Count; i++) {
                    val.Add((string)jsonList[i]);
                }
            }

            return val;
        }

        /// <summary>
        /// Writes the list as a JSON array, so the list a, b becomes the text ["a","b"]. A null
        /// list leaves any stored value in place and does not delete it.
        /// </summary>
        public static void StoreStringList(string key, List<string> stringList)
        {
            if (stringList != null) {
                var json = MiniJSON.Json.Serialize(stringList);
                PlayerPrefs.SetString(key, json);
            }
        }

        /// <summary>
        /// Reads the comma-separated text written by StoreIntList; as with string lists, a missing
        /// key returns defaultList itself.
        /// </summary>
        public static List<int> GetIntListWithDefault(string key, List<int> defaultList)
        {
            var val = defaultList;
            if (PlayerPrefs.HasKey(key)) {
                val = new List<int>();
                var intString = PlayerPrefs.GetString(key);
                // RemoveEmptyEntries makes "" read back as an empty list and "4,,9" as 4 and 9; an
                // entry that is not an integer, such as "x", makes int.Parse throw
                // FormatException.
                var intList = intString.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                for (var i = 0; i < intList.Length; i++) {
                    val.Add(int.Parse(intList[i]));
                }
            }
            return val;
        }

        public static void StoreIntList(string key, List<int> list)
        {
            if (list != null) {
                // Joins the numbers with commas, so 3, 14, -2 becomes "3,14,-2". An empty list
                // stores "", which GetIntListWithDefault reads back as an empty list; a null list
                // stores nothing.
                string result = string.Join(",",
                    Array.ConvertAll(list.ToArray(), new Converter<int, string>(Convert.ToString)));

                PlayerPrefs.SetString(key, result);
            }
        }
    } // class PlayerPrefsKeys
}
