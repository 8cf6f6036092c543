// Stand-in for BestHTTP's HTTPResponse (no BestHTTP here): named by the first commit's BestHTTP fragments only.
namespace BestHTTP
{
	public class HTTPResponse
	{
	}
}
