namespace PriveRen.Network
{
	/// <summary>
	/// Status sent with refuseChallenge by the challenged player. The challenger reads it back as
	/// a UserStatus, so turning a challenge down is sent as UserStatus.Refuse.
	/// </summary>
	public static class CHALLENGE_STATUS
	{
		public const int CANCEL = (int)UserStatus.Refuse;
	}
}
