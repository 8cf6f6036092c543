using System;

namespace PriveRen.Network
{
	/// <summary>A message shown in the chat: a chat line, a whisper, a notice or a new music record.</summary>
	public interface IChatEvent
	{
		ChatEventType type { get; }
		/// <summary>When it happened; set by the client on receipt.</summary>
		DateTime time { get; set; }
	}
}
