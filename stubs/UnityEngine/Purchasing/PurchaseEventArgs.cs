// Stand-in for UnityEngine.Purchasing.PurchaseEventArgs (Unity IAP not available here): a purchase the store has charged.
namespace UnityEngine.Purchasing
{
	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; private set; }

		internal PurchaseEventArgs(Product product)
		{
			purchasedProduct = product;
		}
	}
}
