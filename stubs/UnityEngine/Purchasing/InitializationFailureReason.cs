// Stand-in for UnityEngine.Purchasing.InitializationFailureReason (Unity IAP not available here): why the store did not start.
namespace UnityEngine.Purchasing
{
	public enum InitializationFailureReason
	{
		PurchasingUnavailable,
		NoProductsAvailable,
		AppNotKnown
	}
}
