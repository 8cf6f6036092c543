// Stand-in for BestHTTP's HTTPManager (no BestHTTP here): nothing to set up, as no request goes through BestHTTP.
namespace BestHTTP
{
	public static class HTTPManager
	{
		public static void Setup()
		{
		}
	}
}
