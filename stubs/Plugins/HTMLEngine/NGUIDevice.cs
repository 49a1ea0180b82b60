// HTML engine stand-in: the NGUI device only keeps the UIRoot it draws under.
namespace HTMLEngine.NGUI
{
	public class NGUIDevice
	{
		public UIRoot NGUIRoot;
	}
}
