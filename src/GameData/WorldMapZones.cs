/*
 * World map zones: four compass zones and CENTRAL, after UNDEFINED.
 */
namespace GameData
{
    public enum WorldMapZones
    {
        UNDEFINED,

        NORTHERN,
        EASTERN,
        SOUTHERN,
        WESTERN,
        CENTRAL,
    }
}
