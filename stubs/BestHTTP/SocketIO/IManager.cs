// Stand-in for BestHTTP's SocketIO.IManager (no BestHTTP here): the manager's close call that the game reaches through it.
namespace BestHTTP.SocketIO
{
	public interface IManager
	{
		void Close(bool removeSockets);
	}
}
