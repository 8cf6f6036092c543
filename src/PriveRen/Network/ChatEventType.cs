namespace PriveRen.Network
{
	/// <summary>Kind of a chat event (IChatEvent.type).</summary>
	public enum ChatEventType
	{
		Chat,
		Whisper,
		Notice,
		MusicRecord,
	}
}
