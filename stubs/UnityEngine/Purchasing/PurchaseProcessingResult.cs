// Stand-in for UnityEngine.Purchasing.PurchaseProcessingResult (Unity IAP not available here): whether a paid purchase is done.
namespace UnityEngine.Purchasing
{
	public enum PurchaseProcessingResult
	{
		Complete,
		Pending
	}
}
