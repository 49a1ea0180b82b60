/*
 * Building combat AI categories; None is last, so the zero default is Offensive.
 */
namespace GameData
{
    public enum BuildingCombatAIType
    {
        Offensive,
        Defensive,
        Magic,
        Passive,
        None
    }
}
