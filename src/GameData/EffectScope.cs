/*
 * Scopes an effect can apply to, with UNDEFINED at zero.
 */
namespace GameData
{
    public enum EffectScope
    {
        UNDEFINED,

        REALM,
        UNIT,
        BUILDING,
        COMBAT_ENTITY
    }
}
