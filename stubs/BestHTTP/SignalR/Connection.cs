// Stand-in for BestHTTP's SignalR.Connection (no BestHTTP here): named by the first commit's BestHTTP fragments only.
namespace BestHTTP.SignalR
{
	public class Connection
	{
	}
}
