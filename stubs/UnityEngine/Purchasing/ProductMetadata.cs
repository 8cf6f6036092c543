// Stand-in for UnityEngine.Purchasing.ProductMetadata (Unity IAP not available here): what the store tells of a product.
namespace UnityEngine.Purchasing
{
	public class ProductMetadata
	{
		/// <summary>The store's price text; empty here, no store knows the prices.</summary>
		public string localizedPriceString { get; internal set; } = "";
	}
}
