/*
 * Build-wide switches: which kind of server the game talks to (the login screen marks a test
 * server) and whether the network clients log their traffic and their events.
 */
namespace PriveRen
{
	public static class GameSettings
	{
		public enum GameServerType
		{
			LiveServer,
			TestServer,
		}

		public static GameServerType ServerType = GameServerType.LiveServer;

		public static bool NetLogEnabled = false;

		public static bool NetEventLogEnabled = false;
	}
}
