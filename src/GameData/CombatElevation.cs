/*
 * Ground and Air are the values 1 and 2; GroundAndAir combines them as 3.
 */
namespace GameData
{
    public enum CombatElevation
    {
        None = 0,
        Ground = (1 << 0),
        Air = (1 << 1),
        GroundAndAir = (Ground | Air)
    }
}
