namespace PriveRen.Replay.Data
{
	/// <summary>
	/// Kind of a replay action. Stored in the low 4 bits of each action record, so every value
	/// stays below 16; the ScoreN kinds carry their data in N bits.
	/// </summary>
	public enum ActionType
	{
		Failed = 0,
		Score8 = 1,
		Score16 = 2,
		Score32 = 3,
		ExtraScore8 = 4,
		ExtraScore16 = 5,
		ExtraScore32 = 6,
		ChangeSpeed = 7,
		TouchEmpty = 8,
	}
}
