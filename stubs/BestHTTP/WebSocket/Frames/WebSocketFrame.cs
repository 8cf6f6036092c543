// Stand-in for BestHTTP's WebSocket.Frames.WebSocketFrame (no BestHTTP here): named by the first commit's BestHTTP fragments only.
namespace BestHTTP.WebSocket.Frames
{
	public class WebSocketFrame
	{
	}
}
