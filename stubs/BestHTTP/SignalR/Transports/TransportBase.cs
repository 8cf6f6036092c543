// Stand-in for BestHTTP's SignalR.Transports.TransportBase (no BestHTTP here): named by the first commit's BestHTTP fragments only.
namespace BestHTTP.SignalR.Transports
{
	public abstract class TransportBase
	{
	}
}
