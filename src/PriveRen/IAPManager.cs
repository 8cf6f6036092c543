/*
 * Store purchases of crystals and packages. A purchase goes to the platform's store; when the
 * store reports it paid, the receipt and the payload the server gave at purchasePrepare go to the
 * server (purchaseComplete), whose reply fills the player's currencies, and onPurchaseSuccess is
 * raised. A purchase the store refuses raises onPurchaseFailed with the store's reason.
 *
 * The store is Unity IAP: InitPurchasing registers the products, a Listener hears its answers. A
 * paid purchase stays pending with the store until the server has confirmed it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using PriveRen.Network;

namespace PriveRen
{
	public static class IAPManager
	{
		private static bool s_initialized;
		private static IStoreController s_controller;

		// Products the store has charged whose purchase the server has not confirmed yet; their
		// payload must be kept, not cancelled.
		private static HashSet<string> s_incomplete = new HashSet<string>();

		public static event Action onPurchaseSuccess;
		public static event Action<string, PurchaseFailureReason> onPurchaseFailed;

		/// <summary>
		/// From PurchaseProduct until the purchase has succeeded or failed.
		/// </summary>
		public static bool IsPurchaseProcessing { get; private set; }

		/// <summary>
		/// Registers the shop's crystal products with the store, once.
		/// </summary>
		public static void InitPurchasing()
		{
			if (s_initialized || GameApp.shopTable == null)
			{
				return;
			}

			s_initialized = true;
			ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
			foreach (string productId in GameApp.shopTable.GetCrystalProducts())
			{
				builder.AddProduct(productId, ProductType.Consumable);
			}
			UnityPurchasing.Initialize(new Listener(), builder);
		}

		/// <summary>
		/// Buys a product from the store; the answer comes later through the events. A second call
		/// while one purchase runs is ignored.
		/// </summary>
		public static void PurchaseProduct(string productId)
		{
			if (IsPurchaseProcessing)
			{
				return;
			}

			IsPurchaseProcessing = true;
			if (s_controller == null)
			{
				Failed(productId, PurchaseFailureReason.PurchasingUnavailable);
				return;
			}
			s_controller.InitiatePurchase(productId);
		}

		/// <summary>
		/// True while the store has charged the product but the server has not confirmed it.
		/// </summary>
		public static bool IsIncomplete(string productId)
		{
			return s_incomplete.Contains(productId);
		}

		/// <summary>
		/// The store's price text for the product ("-" when the store gives none).
		/// </summary>
		public static string GetProductPriceString(string productId)
		{
			Product product = s_controller != null ? s_controller.products.WithID(productId) : null;
			return product != null && !string.IsNullOrEmpty(product.metadata.localizedPriceString) ? product.metadata.localizedPriceString : "-";
		}

		/// <summary>
		/// The store charged the product: the server checks the receipt with the purchase's payload
		/// and hands out the goods.
		/// </summary>
		private static void Paid(Product product)
		{
			string productId = product.definition.id;
			string payload;
			if (!Me.payload.TryGetValue(productId, out payload))
			{
				Failed(productId, PurchaseFailureReason.Unknown);
				return;
			}

			s_incomplete.Add(productId);

			NetPurchaseComplete.Param param = new NetPurchaseComplete.Param();
			param.payload = payload;
			param.receipt = product.receipt;

			GameNet.Request<NetPurchaseComplete>("purchaseComplete", param, (error, data) =>
			{
				if (error != 0)
				{
					// The payload stays, so the purchase can be confirmed later.
					Failed(productId, PurchaseFailureReason.Unknown);
					return;
				}

				s_incomplete.Remove(productId);
				Me.payload.Remove(productId);
				s_controller.ConfirmPendingPurchase(product);

				if (data.hasCrystal) Me.crystal = data.crystal;
				if (data.hasGold) Me.gold = data.gold;
				if (data.hasDiamond) Me.diamond = data.diamond;
				if (data.hasStamp) Me.stamp = data.stamp;
				if (data.hasStones)
				{
					for (int i = 0; i < data.stones.Count; ++i)
					{
						Me.AddUserStone(data.stones[i]);
					}
				}
				if (data.hasCoupons)
				{
					Me.SetCoupons(data.coupons);
				}

				IsPurchaseProcessing = false;
				if (onPurchaseSuccess != null)
				{
					onPurchaseSuccess();
				}
			}, false);
		}

		private static void Failed(string productId, PurchaseFailureReason reason)
		{
			IsPurchaseProcessing = false;
			Debug.LogWarning(string.Format("IAPManager: purchase of {0} failed : {1}", productId, reason));
			if (onPurchaseFailed != null)
			{
				onPurchaseFailed(productId, reason);
			}
		}

		private class Listener : IStoreListener
		{
			public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
			{
				s_controller = controller;
			}

			public void OnInitializeFailed(InitializationFailureReason error)
			{
				Debug.LogWarning("IAPManager: the store did not start : " + error);
			}

			public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
			{
				Paid(e.purchasedProduct);
				return PurchaseProcessingResult.Pending;
			}

			public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
			{
				Failed(product.definition.id, reason);
			}
		}
	}
}
