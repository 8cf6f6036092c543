// Stand-in for BestHTTP's SignalR.Messages.ProgressMessage (no BestHTTP here): named by the first commit's BestHTTP fragments only.
namespace BestHTTP.SignalR.Messages
{
	public class ProgressMessage
	{
	}
}
