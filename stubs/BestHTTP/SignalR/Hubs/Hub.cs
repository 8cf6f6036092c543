// Stand-in for BestHTTP's SignalR.Hubs.Hub (no BestHTTP here): named by the first commit's BestHTTP fragments only.
namespace BestHTTP.SignalR.Hubs
{
	public class Hub
	{
	}
}
