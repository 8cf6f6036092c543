// Stand-in for BestHTTP's ConnectionBase (no BestHTTP here): named by the first commit's BestHTTP fragments only.
namespace BestHTTP
{
	public class ConnectionBase
	{
	}
}
