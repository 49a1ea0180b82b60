/*
 * Stat kinds for movement speed, damage, hit points, attack rate and range.
 */
namespace GameData
{
    public enum StatType
    {
        UNDEFINED,

        MOVE_SPEED,
        DAMAGE,
        HIT_POINTS,
        ATTACK_RATE,
        RANGE
    }
}
