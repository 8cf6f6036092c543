// Stand-in for BestHTTP's SignalR.Transports.TransportStates (no BestHTTP here): named by the first commit's BestHTTP fragments only.
namespace BestHTTP.SignalR.Transports
{
	public enum TransportStates
	{
		Initial,
		Connecting,
		Reconnecting,
		Starting,
		Started,
		Closing,
		Closed
	}
}
