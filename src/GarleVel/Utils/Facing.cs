/*
 * Eight- and sixteen-point compass directions. NONE is declared first, so default(Facing) is NONE.
 */
namespace GarleVel.Utils
{
    public enum Facing
    {
        NONE,
        NORTH,
        EAST,
        SOUTH,
        WEST,
        NE,
        SE,
        NW,
        SW,
        NNE,
        ENE,
        SSE,
        ESE,
        NNW,
        WNW,
        SSW,
        WSW
    }
}
