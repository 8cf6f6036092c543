using System;

namespace PriveRen.Network
{
	/// <summary>Pushed: a player entered the top ranking of a chart.</summary>
	public class NetEventNewMusicRanking : IChatEvent
	{
		public const string method = "event_newMusicRanking";

		public int musicid;
		public int noteid;
		public int uid;
		public string name;
		public string nation;
		public int score;
		/// <summary>Place in the ranking, 0 for the first.</summary>
		public int ranking;

		public ChatEventType type { get { return ChatEventType.MusicRecord; } }

		public DateTime time { get; set; }
	}
}
