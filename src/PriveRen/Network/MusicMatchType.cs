namespace PriveRen.Network
{
	/// <summary>NetEventMatch.matchtype: 0 is a match between two players (1 is against the computer).</summary>
	public enum MusicMatchType
	{
		UserRequest = 0,
	}
}
