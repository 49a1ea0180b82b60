/*
 * Reads server messages carrying a display window, text per language and optional level, faction
 * and country requirements, and decides whether a given player should see one. The constructor
 * converts server millisecond timestamps to local times and keeps only the current language's
 * text. IsVisibleToUser applies the requirements in turn. Encode writes the fields back in the
 * same key layout.
 */
using System.Collections.Generic;
using System;
using GarleVel.Realm;
using GarleVel.Player;
using GarleVel.Utils;


namespace GameData
{
    /// <summary>
    /// Wrapper class for the messages sent by the server.
    /// </summary>
    public class SystemBGMessage : BGMessage
    {
        private const string MESSAGE = "msg";
        private const string ADDTIME = "time";
        private const string START = "start";
        private const string END = "end";
        private const string REQS = "reqs";
        private const string LEVEL = "lvl";
        private const string FACTIONS = "factions";
        private const string COUNTRIES = "countries";

		public string message;
		/// <summary>
		/// Null when the data has no requirements entry; IsVisibleToUser treats null and empty
		/// alike as no restriction.
		/// </summary>
		protected IList<string> requiredCountries;
		protected IList<Faction> requiredFactions;
        public DateTime startTime = DateTime.MinValue;
        public DateTime endTime = DateTime.MaxValue;
        /// <summary>
        /// -1 means no level requirement; only values above zero are checked.
        /// </summary>
        protected int minLevel = -1;

        public SystemBGMessage() : base()
        {}

        public SystemBGMessage(IDictionary<string, object> data) : base(data)
        {
            this.startTime = ServerTime.ServerTimeToLocalTime(DataAccessHelper.GetLong(START, data));
            // -1, or any value at or beyond the server's maximum timestamp, means the message
            // never ends.
            long endAsLong = DataAccessHelper.GetLong(END, data);
            if(endAsLong != -1 && endAsLong < ServerTime.MaxServerMs)
            {
                this.endTime = ServerTime.ServerTimeToLocalTime (endAsLong);
            }
            else
            {
                this.endTime = DateTime.MaxValue;
            }
				
            // Only the current language's text is kept. When it is missing the error is logged and
            // message stays empty, which IsVisibleToUser treats as not visible.
            IDictionary<string, object> msgsOfLanguages = DataAccessHelper.GetObject<IDictionary<string,object>> (MESSAGE, data);
            this.message = DataAccessHelper.GetString(LanguageManager.Instance.GetCurrentLanguage(), msgsOfLanguages, string.Empty);
            
            if(string.IsNullOrEmpty(message))
            {
                UnityEngine.Debug.LogError("Message text missing for current language (" + LanguageManager.Instance.GetCurrentLanguage() + ")");
            }
				
            // Requirements are optional; without the key the level stays -1 and both lists stay
            // null.
            if (data.ContainsKey (REQS)) {
                IDictionary<string, object> reqs = data [REQS] as IDictionary<string, object>;
                this.minLevel = DataAccessHelper.GetInt (LEVEL, reqs, -1);
                this.requiredFactions = DataAccessHelper.GetEnumList<Faction> (FACTIONS, reqs);
                this.requiredCountries = DataAccessHelper.GetStringList (COUNTRIES, reqs);
            }
        }

        /// <summary>
        /// Each raw entry becomes one message, in the same order, with no filtering.
        /// </summary>
        public static IList<SystemBGMessage> CreateFromRawList(List<object> msgs)
        {
            ELNERO_List<SystemBGMessage> result = new ELNERO_List<SystemBGMessage>();

            for (int i = 0; i < msgs.Count; i++)
            {
                SystemBGMessage msgObj = new SystemBGMessage(msgs [i] as IDictionary<string, object>);
                result.Add(msgObj);
            }

            return result;
        }

        public virtual bool IsVisibleToUser(DateTime currentTimeUTC, PlayerAccount account, Realm playerRealm)
        {
            if (string.IsNullOrEmpty (this.message))
            {
                return false;
            }

            // Both ends of the window are inclusive; an end time of DateTime.MaxValue never closes
            // it.
            if (currentTimeUTC < this.startTime || currentTimeUTC > this.endTime)
            {
                return false;
            }

            // minLevel 10 hides the message from a level 9 realm.
            if (this.minLevel > 0 && playerRealm.data.level < this.minLevel)
            {
                return false;
            }

            // With a non-empty list, the player's faction must appear in it.
            if (this.requiredFactions != null && this.requiredFactions.Count > 0)
            {
                bool isMatch = false;
                for (int i = 0; i < this.requiredFactions.Count; i++)
                {
                    if (this.requiredFactions [i] == playerRealm.faction)
                    {
                        isMatch = true;
                        break;
                    }
                }

                if (!isMatch)
                {
                    return false;
                }
            }

            if (this.requiredCountries != null && this.requiredCountries.Count > 0)
            {
                bool isMatch = false;
                for (int i = 0; i < this.requiredCountries.Count; i++)
                {
                    // Country names are compared with string.Equals, so case and spelling must
                    // match exactly.
                    if (this.requiredCountries [i].Equals(account.country))
                    {
                        isMatch = true;
                        break;
                    }
                }

                if (!isMatch)
                {
                    return false;
                }
            }

            return true;
        }

        public override IDictionary<string, object> Encode()
        {
            IDictionary<string, object> data = base.Encode();
            data [START] = ServerTime.LocalTimeToServerMs (this.startTime);

            // An open-ended message writes -1, which the constructor reads back as
            // DateTime.MaxValue.
            long endTimeProtocol = -1;
            if (this.endTime != DateTime.MaxValue)
            {
                endTimeProtocol = ServerTime.LocalTimeToServerMs (this.endTime);
            }
            data [END] = endTimeProtocol;

            Dictionary<string, object> reqs = new Dictionary<string, object>();
            reqs [LEVEL] = this.minLevel;
            // A requirement list that was never set is written as an empty list. An empty list
            // also means there is no restriction.
            reqs [FACTIONS] = this.requiredFactions != null ? new List<Faction> (this.requiredFactions) : new List<Faction> ();
            reqs [COUNTRIES] = this.requiredCountries != null ? new List<string> (this.requiredCountries) : new List<string> ();

            data [REQS] = reqs;

            Dictionary<string, object> msgsOfLanguages = new Dictionary<string, object> ();
            // Only the current language's text is encoded, since the constructor kept no others.
            msgsOfLanguages [LanguageManager.Instance.GetCurrentLanguage ()] = this.message ?? string.Empty;

            data [MESSAGE] = msgsOfLanguages;

            return data;
        }
    }
}
