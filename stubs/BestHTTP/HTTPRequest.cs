// Stand-in for BestHTTP's HTTPRequest (no BestHTTP here): named by the first commit's BestHTTP fragments only.
namespace BestHTTP
{
	public class HTTPRequest
	{
	}
}
