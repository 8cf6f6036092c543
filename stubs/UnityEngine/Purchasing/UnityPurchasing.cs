// Stand-in for UnityEngine.Purchasing.UnityPurchasing (Unity IAP not available here): starts a store that charges nothing:
// every purchase fails as PurchasingUnavailable, unless a test sets paid (internal; only the tests' assembly sees it).
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Game.Tests")]

namespace UnityEngine.Purchasing
{
	public static class UnityPurchasing
	{
		/// <summary>Tests only: the store charges each purchase and hands its receipt to ProcessPurchase.</summary>
		internal static bool paid;

		private static int s_transaction;

		/// <summary>Starts the store; the listener hears of it on a later frame, as from a real store.</summary>
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			Store store = new Store(listener, new ProductCollection(builder.products));
			EngineLoop.Post(() => listener.OnInitialized(store, null));
		}

		private class Store : IStoreController
		{
			private readonly IStoreListener m_listener;

			public ProductCollection products { get; private set; }

			public Store(IStoreListener listener, ProductCollection products)
			{
				m_listener = listener;
				this.products = products;
			}

			public void InitiatePurchase(string productId)
			{
				Product product = products.WithID(productId);
				bool charge = paid;
				EngineLoop.Post(() =>
				{
					if (product == null)
					{
						m_listener.OnPurchaseFailed(new Product(new ProductDefinition(productId, ProductType.Consumable)), PurchaseFailureReason.ProductUnavailable);
					}
					else if (!charge)
					{
						m_listener.OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable);
					}
					else
					{
						product.receipt = string.Format("{{\"Store\":\"stand-in\",\"TransactionID\":\"{0}\",\"Payload\":\"\"}}", ++s_transaction);
						m_listener.ProcessPurchase(new PurchaseEventArgs(product));
					}
				});
			}

			public void ConfirmPendingPurchase(Product product)
			{
				// Nothing is kept for a later start: the purchase is done.
			}
		}
	}
}
