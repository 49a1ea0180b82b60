/*
 * Enumerations for a player's account status, gender, platform, and role as a player or a tester.
 */
using GarleVel.Utils;

namespace GarleVel.Player
{
	public enum PlayerStatus
	{
		New,
		Active,
		Banned,
		Disabled,
		Removed,
		Unknown
	}
    public enum Gender
    {
        Male,
        Female,
        None
    }
    public enum GamePlatform
    {
        None,
        GameCenter,
        Facebook,
        IOS,
		GOOGLE,
		Name,
		GOOGLEPLAY,
		AMAZON,
        GAMECIRCLE,
        EMAIL
    }
	public enum UserRole
	{
		Player,
		Tester
	}
}
