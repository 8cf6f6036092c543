namespace PriveRen.Network
{
	/// <summary>Trade stamps for a product; the reply carries the stone got (or null) and the new counts.</summary>
	public class NetChangeStamp
	{
		public const string method = "changeStamp";

		public class Param
		{
			public int productid;
		}

		/// <summary>The stone got, in the server's stone format (new Stone(int[])).</summary>
		public int[] stone;
		public int stampstone;
		public int refine;
		public int stamp;
	}
}
