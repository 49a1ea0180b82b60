/*
 * String keys for a faction's battleground stats: tiles, points, wins and loses.
 */
namespace GameData
{
    public static class BGFactionStatKeys
    {
        public const string TILES = "tiles";
        public const string POINTS = "points";
        public const string WINS = "wins";
        public const string LOSES = "loses";
    }
}
