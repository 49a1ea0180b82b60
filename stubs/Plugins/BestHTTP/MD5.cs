// BestHTTP stand-in: its MD5 hands on to the framework's System.Security.Cryptography.MD5.
namespace BestHTTP.PlatformSupport.Cryptography
{
	public static class MD5
	{
		public static System.Security.Cryptography.MD5 Create()
		{
			return System.Security.Cryptography.MD5.Create();
		}
	}
}
