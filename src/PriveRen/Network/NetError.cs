namespace PriveRen.Network
{
	/// <summary>Error value of a server reply; 0 is success.</summary>
	public static class NetError
	{
		public const int NONE = 0;
	}
}
