using System;
using System.Collections.Generic;
using GarleVel.Utils;

namespace GameData {

    /// <summary>
    /// Store rules definition.
    /// </summary>
    public class StoreRules
    {
        /// <summary>
        /// Parsed with the invariant culture, for example "2020-01-31 18:00"; any other layout
        /// throws FormatException.
        /// </summary>
        private const string SCHED_DATE_FORMAT = "yyyy-MM-dd HH:mm";
        private const string SCHEDULE = "schedule";
        private const string START_DATE = "startDate";
        private const string END_DATE = "endDate";
        private const string NEW_USER = "newUser";

        /// <summary>
        /// The start of availability of this store.
        /// </summary>
        public DateTime startDate;
        /// <summary>
        /// The end of availability of the store.
        /// </summary>
        public DateTime endDate;
        /// <summary>
        /// Flag indicating that this store should only be available to new users.
        /// </summary>
        public bool newUserOnly;

        /// <summary>
        /// Initializes a new instance of the <see cref="StoreRules"/> class.
        /// </summary>
        public StoreRules()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StoreRules"/> class.
        /// </summary>
        /// <param name="data">Data used to construct a store rule object.</param>
        public StoreRules(IDictionary<string, object> data)
        {
            if (data.ContainsKey(SCHEDULE))
            {
                IDictionary<string, object> schedule = data[SCHEDULE] as IDictionary<string, object>;

                // A missing "startDate" or "endDate" string fails the parse and throws, aborting
                // the whole store definition.
                if (!DateTime.TryParseExact(DataAccessHelper.GetString(START_DATE, schedule), SCHED_DATE_FORMAT, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out this.startDate))
                {
                    throw new FormatException("Unable to parse start date " + DataAccessHelper.GetString(START_DATE, schedule));
                }

                if (!DateTime.TryParseExact(DataAccessHelper.GetString(END_DATE, schedule), SCHED_DATE_FORMAT, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out this.endDate))
                {
                    throw new FormatException("Unable to parse end date " + DataAccessHelper.GetString(END_DATE, schedule));
                }

                try
                {
                    // Schedule times are read as Pacific wall-clock times and stored as UTC; the
                    // id is an IANA name, not a Windows one.
                    var pacificTimeZone = TimeZoneInfo.FindSystemTimeZoneById("America/Los_Angeles");
                    startDate           = TimeZoneInfo.ConvertTime(startDate, pacificTimeZone, TimeZoneInfo.Utc);
                    endDate             = TimeZoneInfo.ConvertTime(endDate, pacificTimeZone, TimeZoneInfo.Utc);
                }
                catch(Exception e)
                {
                    // If the zone lookup fails, the dates stay unconverted Pacific times and are
                    // compared later as if they were UTC.
                    UnityEngine.Debug.LogError("Unable to convert time from PST to UTC. Sale expiry time may not be in sync with the server.");
                    UnityEngine.Debug.LogError(string.Format("{0}: {1}", e.Message, e.StackTrace));
                }
            }

            // Read even when there is no schedule; without one, startDate and endDate stay
            // DateTime.MinValue.
            this.newUserOnly = DataAccessHelper.GetBool(NEW_USER, data, false);
        }
    }

    /// <summary>
    /// Store definition.
    /// </summary>
    public class StoreDefinition
    {
        private const string ENABLED = "enabled";
        private const string RULES = "rules";
        private const string INVENTORY = "inventory";
        private const string SALE_DATA = "salesData";
        private const string TAGS = "tags";
        private const string DURATION = "duration";

        /// <summary>
        /// The store identifier.
        /// </summary>
        public string id;
        /// <summary>
        /// Flag indicating whether or not the store is enabled
        /// </summary>
        public bool enabled;
        /// <summary>
        /// The rules that drive when the store is available;
        /// </summary>
        public StoreRules rules;
        /// <summary>
        /// The actual items the store has for sale.
        /// </summary>
        public IList<VirtualGoodTemplate> inventory;
        /// <summary>
        /// The data associated with a sale (if any).
        /// </summary>
        public StoreSaleData saleData;
        /// <summary>
        /// Any tags associated with the store definition.
        /// </summary>
        public IList<string> tags;

        /// <summary>
        /// -1 means no duration was given in the data.
        /// </summary>
        public int duration = -1;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="StoreDefinition"/> class.
        /// </summary>
        public StoreDefinition()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StoreDefinition"/> class.
        /// </summary>
        /// <param name="data">Data used to construct the definition.</param>
        public StoreDefinition(IDictionary<string, object> data)
        {
            this.id = DataAccessHelper.GetString("id", data);
            // A store with no "enabled" key counts as enabled.
            this.enabled = DataAccessHelper.GetBool(ENABLED, data, true);

            if (data.ContainsKey(StoreDefinition.RULES))
            {
                // Without a "rules" key, rules stays null, so callers must check for null before
                // reading dates.
                this.rules = new StoreRules(data[RULES] as IDictionary<string, object>);
            }

            this.inventory = new ELNERO_List<VirtualGoodTemplate>();
            // Each inventory entry must be a dictionary; anything else reaches VirtualGoodTemplate
            // as null.
            IList<object> inventoryList = DataAccessHelper.GetList(INVENTORY, data);
            for (int i = 0; i < inventoryList.Count; i++)
            {
                VirtualGoodTemplate good = new VirtualGoodTemplate(inventoryList[i] as IDictionary<string, object>);
                this.inventory.Add(good);
            }

            if (data.ContainsKey(SALE_DATA))
            {
                this.saleData = new StoreSaleData(data[SALE_DATA] as IDictionary<string, object>);
            }

            if (data.ContainsKey(TAGS))
            {
                // Left null, not empty, when the "tags" key is missing.
                this.tags = DataAccessHelper.GetStringList(TAGS, data);
            }

            if (data.ContainsKey(DURATION))
            {
                this.duration = DataAccessHelper.GetInt(DURATION, data);
            }
        }
    }
}
