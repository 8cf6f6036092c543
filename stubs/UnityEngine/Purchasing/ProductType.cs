// Stand-in for UnityEngine.Purchasing.ProductType (Unity IAP not available here): how a product is sold.
namespace UnityEngine.Purchasing
{
	public enum ProductType
	{
		Consumable,
		NonConsumable,
		Subscription
	}
}
