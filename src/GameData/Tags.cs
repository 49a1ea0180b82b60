/*
 * Defines the string tags used across game data to mark building kinds, halfling bonuses, levels
 * and unit roles. Code compares against these shared constants rather than repeating literals, and
 * BastionFillPatterns builds its fill patterns from the unit-role constants.
 */
namespace GameData
{
	public static class Tags
	{
		public const string IGNORE = "ignore";
		public const string STRONGHOLD = "stronghold";
		public const string BARRACKS = "barracks";
		public const string ACADEMY = "academy";
		public const string TRAINING_CENTER = "training_center";
		public const string WORKSHOP = "workshop";
		public const string BASTION = "bastion";
		/// <summary>
		/// Several values differ from their constant names, e.g. RESOURCE_GENERATOR is "mine", so
		/// data files must use the value.
		/// </summary>
		public const string RESOURCE_STORAGE = "storage";
		public const string RESOURCE_GENERATOR = "mine";
		public const string GOLD = "gold";
		public const string IRONITE = "ironite";
		public const string HEALING = "healing";
		public const string WALL = "wall";
		public const string SUMMON_GATE = "summon_gate";
		public const string COMBAT_BUILDING = "combat";
		public const string CANNON = "cannon";
		public const string TOWER = "tower";
		public const string MORTAR = "mortar";
		public const string INDESTRUCTIBLE = "indestructible";
		public const string DECORATION = "decoration";
		public const string NO_BASTION = "no_bastion";
		public const string QUEST_ONLY = "quest_only";
		public const string MAGIC_BUILDING = "magic_building";
		public const string TAUNT_BUILDING = "taunt_building";
		public const string BUFF_BUILDING = "buff_building";
		public const string WORKER = "worker";
		public const string TEMPORARY_BUILDING = "temp_building";
		public const string SALE = "sale";
		public const string GUILD_HALL = "guild_hall";
		public const string NEW = "new";
		/// <summary>
		/// The halfling values are short forms too, e.g. HALFLING_WORKER_SPEED is "half_bldupg";
		/// compare against the constant, never a spelled-out name.
		/// </summary>
		public const string HALFLING = "halfling";
		public const string HALFLING_UNIT_BUILD = "half_unitbld";
		public const string HALFLING_WORKER_SPEED = "half_bldupg";
		public const string HALFLING_UNIT_UPGRADE = "half_unitupg";
		public const string HALFLING_MINE_YIELD = "half_mine";
		public const string HALFLING_SPELL_COST = "half_spellcost";
		public const string HALFLING_DEFENSE_HP = "half_defense";
		public const string LEVEL_1 = "lvl1";
		public const string LEVEL_2 = "lvl2";
		public const string LEVEL_3 = "lvl3";
		public const string SIEGE = "siege";
		public const string FLYING = "flying";
		/// <summary>
		/// Unit-role tags; BastionFillPatterns combines these into its fill patterns.
		/// </summary>
		public const string MONSTER = "monster";
		public const string HERO = "hero";
		public const string BASIC_MELEE = "basic_melee";
		public const string BASIC_RANGED = "basic_ranged";
		public const string ADVANCED_MELEE = "adv_melee";
		public const string ADVANCED_RANGED = "adv_ranged";
		public const string TOUGH_GUY = "toughguy";
		public const string SUPPORT = "support";

		/// <summary>
		/// Eight roles. SIEGE is here but not in BastionFillPatterns.ALL_UNITS, which has seven,
		/// and FLYING and HERO are in neither.
		/// </summary>
		public static string[] CORE_UNIT_TYPES = new string[]
		{
			SIEGE, MONSTER, BASIC_MELEE, BASIC_RANGED, ADVANCED_MELEE, ADVANCED_RANGED, TOUGH_GUY, SUPPORT
		};
	}
}
