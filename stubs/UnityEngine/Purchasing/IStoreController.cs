// Stand-in for UnityEngine.Purchasing.IStoreController (Unity IAP not available here): the started store.
namespace UnityEngine.Purchasing
{
	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(string productId);
		void ConfirmPendingPurchase(Product product);
	}
}
