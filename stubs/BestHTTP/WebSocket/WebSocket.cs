// Stand-in for BestHTTP's WebSocket.WebSocket (no BestHTTP here): named by the first commit's BestHTTP fragments only.
namespace BestHTTP.WebSocket
{
	public class WebSocket
	{
	}
}
