// Stand-in for UnityEngine.Purchasing.StandardPurchasingModule (Unity IAP not available here): the platform's store module.
namespace UnityEngine.Purchasing
{
	public class StandardPurchasingModule
	{
		private static readonly StandardPurchasingModule s_instance = new StandardPurchasingModule();

		public static StandardPurchasingModule Instance()
		{
			return s_instance;
		}
	}
}
