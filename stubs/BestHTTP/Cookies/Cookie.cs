// Stand-in for BestHTTP's Cookie (no BestHTTP here): named (by its namespace) by the first commit's BestHTTP fragments only.
namespace BestHTTP.Cookies
{
	public class Cookie
	{
	}
}
