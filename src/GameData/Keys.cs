/*
 * String key constants shared across game data: template and realm fields, work and build values,
 * shop, resource rates, map info and battle data. Each is a public const, so its value is copied
 * at compile time into the code that uses it, and changing a value requires rebuilding every user.
 * Several names differ from their values, and lookups match the value.
 */
namespace GameData
{
    public static class Keys
    {
        /// <summary>
        /// These are three separate keys, "id", "tId" and "templateId", and they are not
        /// interchangeable.
        /// </summary>
        public const string ID = "id";
        public const string TID = "tId";
        public const string TEMPLATE_ID = "templateId";
        public const string NAME = "name";
        public const string PLAYER_ID = "playerId";
        public const string DESCRIPTION = "description";
        public const string REQUIREMENTS = "requirements";
        public const string REALM_EFFECTS = "realmEffects";
        public const string BUILDINGS = "buildings";
        public const string FACTION = "faction";
        public const string WALLS = "walls";
        public const string ATTRS = "attrs";
        public const string ATTRS_BY_LEVEL = "attrsByLevel";
        public const string TAGS = "tags";
        public const string COUNT = "count";
        public const string COST = "cost";
        public const string DATA = "data";
        /// <summary>
        /// Level keys come in three forms: "level" here, "lvl" for LEVEL_ABBREV and "tLevel" for
        /// TEMPLATE_LEVEL.
        /// </summary>
        public const string LEVEL = "level";

        public const string INVENTORY = "inventory";
        public const string WARBANDS = "warbands";
        public const string CONSUMABLES = "consumables";
        public const string SPELLS = "spells";
        public const string TECHNOLOGY = "technology";
        public const string COMPLETED_RESEARCH = "completedResearch";
        public const string RESOURCES = "resources";
        /// <summary>
        /// PREFS reads the key "settings", not "prefs".
        /// </summary>
        public const string PREFS = "settings";
        public const string STATS = "stats";
        public const string CAMPAIGN = "campaign";
        public const string QUESTS = "quests";
        public const string SKIRMISHES = "skirmishes";
        public const string REPUTATION = "reputation";
        public const string SLOT = "slot";
        public const string SCORE = "score";
        public const string SHIELD_EXPIRY = "shieldExpiry";
        public const string LOCK_EXPIRY = "lockExpiry";
        public const string CREATEDT = "createDt";
        public const string UPDATEDT = "updateDt";
        public const string BGRANK = "bgRank";
        /// <summary>
        /// GUILD_HALL_DATA uses the short key "ghd".
        /// </summary>
        public const string GUILD_HALL_DATA = "ghd";

        /// <summary>
        /// These nested keys are reached as Keys.RealmPrefs.BOUGHT_PACKAGES, whose value is
        /// "bpacks".
        /// </summary>
        public static class RealmPrefs
        {
            public const string BOUGHT_PACKAGES = "bpacks";
        }

        /// <summary>
        /// UPGRADE_COST is the plural "upgradeCosts", while BUILD_COST further down is the singular
        /// "buildCost".
        /// </summary>
        public const string UPGRADE_COST = "upgradeCosts";
        public const string UPGRADE_TIME = "upgradeTime";
        public const string COMBAT_STATS = "combatStats";
        public const string STORAGE_CAPACITY = "storageCapacity";
        public const string LEVEL_ABBREV = "lvl";
        public const string RESOURCE_PRODUCTION = "resourceProduction";
        public const string XP = "xp";
        public const string XP_GAIN = "xpGain";
        public const string TYPE = "type";
        public const string TEMPLATE_LEVEL = "tLevel";

        public const string START_TIME = "startTime";
        /// <summary>
        /// Short keys follow: "dmg", "c", "x" and "y" for damage taken, charge and the map tile
        /// position.
        /// </summary>
        public const string DMG_TAKEN = "dmg";
        public const string CHARGE = "c";
        public const string MAP_TILE_POSX = "x";
        public const string MAP_TILE_POSY = "y";
        public const string STATUS = "status";
        public const string IRONITE = "ironite";
        public const string GOLD = "gold";
        public const string CRYSTAL = "crystal";
        public const string STORAGE = "storage";
        public const string UNITS = "units";
        public const string LAST_ACTION = "lastActionTime";

        public const string WORK_QUEUE = "workQueue";

        public const string BUILD_COST = "buildCost";
        public const string BUILD_TIME = "buildTime";
        /// <summary>
        /// Build time has both "buildTime" and the short "bt"; use whichever one the data carries.
        /// </summary>
        public const string BUILD_TIME_ABBRV = "bt";
        public const string BUILD_XP = "buildXP";

        public const string BUILD_LIMITS = "buildLimits";

        public const string REPAIR_RATE = "repairRate";
        public const string COMBAT_AI_TYPE = "combatAIType";
        public const string TARGETING_RULES = "targetingRules";
        public const string PREFAB = "prefab";
        public const string SHOP = "shop";
        public const string SHOP_ORDER = "shopOrder";

        /// <summary>
        /// Rate keys pair with the resource keys above, for example "goldRate" beside "gold".
        /// </summary>
        public const string IRONITE_RATE = "ironiteRate";
        public const string GOLD_RATE = "goldRate";
        public const string CRYSTAL_RATE = "crystalRate";

        public const string UNIT_COLLECTION = "collection";
        /// <summary>
        /// PLAYERNAME_ABBREV is "pName", and REALM_PLAYER_TYPE below is "pType".
        /// </summary>
        public const string PLAYERNAME_ABBREV = "pName";
        public const string BATTLEGROUND_MAP = "bgMap";

        public const string MAP_REGION_INFO = "regionMapInfo";

        /// <summary>
        /// Defense rating uses the bare key "rating"; offense uses "offRating".
        /// </summary>
        public const string REALM_DEFENSE_RATING = "rating";
        public const string REALM_OFFENSE_RATING = "offRating";

        public const string BUILDING_MODE = "bm";

        // used in battle data mostly
        public const string VG_UPGRADED = "upgraded";
        public const string VG_BUILD = "built";
        public const string VG_USED = "used";
        /// <summary>
        /// VG_COUNT is "num", unlike COUNT, which is "count".
        /// </summary>
        public const string VG_COUNT = "num";
        public const string VG_FILL = "fill";

        /// <summary>
        /// This has the same "duration" value as SpellKey.DURATION, though it lives in a separate
        /// class.
        /// </summary>
        public const string DURATION = "duration";
        public const string REMOVE_BLDG_AT_TIME = "brt";
        public const string REALM_PLAYER_TYPE = "pType";
    }
}
