/*
 * Tournament action triggers by battle kind, with values 1 to 3.
 */
namespace GameData
{
    public enum TournamentActionTrigger
    {
        UNDEFINED = 0,

        PVP_BATTLES = 1,
        PVP_BG_BATTLES = 2,
        BG_BATTLES = 3,
    }
}
