/*
 * String keys for spell attribute values such as hit points, damage, speed modifiers, damage
 * reduction and duration.
 */
namespace GameData
{
    public static class SpellKey
    {
        public const string HP = "hp";
        public const string DURATION = "duration";
        public const string ATTACK_SPEED_MOD = "attRateModifier";
        public const string MOVE_SPEED_MOD = "moveSpeedModifier";
        public const string UNIT_DMG = "unitDmg";
        public const string BLDG_DMG = "buildingDmg";
        public const string RESOURCE_STORAGE_DMG = "storageDmg";
        public const string DMG_REDUCTION = "dmgReduction";
        /// <summary>
        /// PULSE_LENGTH reads the key "healPerSec"; the name differs from the value.
        /// </summary>
        public const string PULSE_LENGTH = "healPerSec";
    }
}
