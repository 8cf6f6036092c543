namespace PriveRen.Network
{
	/// <summary>Error value of a server reply; 0 is success.</summary>
	public static class ErrorCode
	{
		public const int Success = 0;
		public const int NoError = 0;
	}
}
