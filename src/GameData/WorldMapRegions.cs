/*
 * World map regions: nine named ones after UNDEFINED at zero.
 */
namespace GameData
{
    public enum WorldMapRegions
    {
        UNDEFINED,

        ICEMOOR,
        IRONVALE,
        MURA_GAR,
        FREYDELL,
        ULIMA,
        BLACKCREST,
        AGRAYLLA,
        FALLOAK,
        DESOLATE_PLAINS
    }
}
