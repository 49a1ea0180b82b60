namespace GarleVel.Web.Api
{
	/// <summary>
	/// Error codes of the game API that callers act on, beside the ones in GameServer.Errors.
	/// </summary>
	public class ApiInfo
	{
		public enum ApiErrors
		{
			BATTLEGROUNDS_INVALID_BATTLE = 150,
			BATTLEGROUNDS_INSUFFICIENT_CRYSTAL_BOOST = 151
		}
	}
}
