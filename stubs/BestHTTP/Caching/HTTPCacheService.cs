// Stand-in for BestHTTP's HTTPCacheService (no BestHTTP here): named (by its namespace) by the first commit's BestHTTP fragments only.
namespace BestHTTP.Caching
{
	public static class HTTPCacheService
	{
	}
}
