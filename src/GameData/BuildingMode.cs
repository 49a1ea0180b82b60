/*
 * Building modes in bastion and magic variants, with NONE at zero.
 */
namespace GameData
{
    public enum BuildingMode
    {
        NONE,
        BASTION_FOLLOW,
        BASTION_RADIUS,
        BASTION_CLOSE,
        MAGIC_OFFENSIVE,
        MAGIC_DEFENSIVE
    }
}
