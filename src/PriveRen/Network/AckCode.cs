namespace PriveRen.Network
{
	/// <summary>Error value of a server reply; 0 is success.</summary>
	public static class AckCode
	{
		public const int SUCCESS = 0;
	}
}
