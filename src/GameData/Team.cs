/*
 * Team sides, with None as the zero default.
 */
namespace GameData
{
    public enum Team
    {
        None,
        Player,
        Enemy
    }
}
