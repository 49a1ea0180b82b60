// Google Play Games stand-in: bare declarations of the types named by the plugin pieces in src/GooglePlayGames; the game uses none of them, so they have no members.
namespace GooglePlayGames.BasicApi
{
	public enum ResponseStatus { }
}

namespace GooglePlayGames.BasicApi.Events
{
	public interface IEvent { }
}

namespace GooglePlayGames.BasicApi.Multiplayer
{
	public class Invitation { }
}
