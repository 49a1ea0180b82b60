/*
 * Attack styles; NONE is first, so it is the zero default.
 */
namespace GameData
{
    public enum AttackType
    {
        NONE,
        MELEE,
        RANGED,
        RANGED_CONE,
        SPLASH
    }
}
