namespace PriveRen.Replay
{
	/// <summary>A replay's judgements, walked in note order with a cursor.</summary>
	public interface IReplayNote
	{
		/// <summary>Decision time of the note at the cursor.</summary>
		float Time { get; }
		NoteDecision Decision { get; }
		/// <summary>Notes left from the cursor on.</summary>
		int Count { get; }
		void First();
		void Next();
	}
}
