/*
 * Achievement kinds with implicit values counting up from UNDEFINED at zero; inserting a member
 * mid-list shifts every later value, which matters wherever these numbers are stored or sent.
 */
namespace GameData
{
    public enum AchievementType
    {
        UNDEFINED,
        BUILDING_UPGRADED,
        UNLOCK_SPELLS,
        BUILDING_FINISHED,
        UNLOCK_UNITS,
        UNIT_UPGRADED,
        BUILDING_DESTROYED,
        BATTLE_WON,
        LOOTED_GOLD,
        LOOTED_IRONITE,
        STARS_WON,
        LEVEL,
        DAYS_PLAYED,
        HERO_LEVEL,
        BATTLE_COMPLETE,
        RANK_REACHED,
        PVP_BATTLE_COMPLETE,
        BG_BATTLE_WON,
        PVP_BATTLE_WON,
        BG_BATTLE_COMPLETE,
        FAST_VICTORY,
        TOURNAMENT_WINS
    }
}
