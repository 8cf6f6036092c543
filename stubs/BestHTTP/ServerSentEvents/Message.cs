// Stand-in for BestHTTP's ServerSentEvents.Message (no BestHTTP here): named by the first commit's BestHTTP fragments only.
namespace BestHTTP.ServerSentEvents
{
	public class Message
	{
	}
}
