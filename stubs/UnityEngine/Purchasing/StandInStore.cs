// Stand-in for the app store behind Unity IAP (UnityEngine.Purchasing): a billing stand-in. It sells
// the products of its catalogue, but every purchase ends unpaid (the buyer cancels it) unless a
// test has called PayNextPurchase for it, on the store open now. A paid purchase gets a receipt in
// the Google Play form, signed with a key only this store holds. A store opened anew starts with
// nothing pending from an earlier one.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace UnityEngine.Purchasing
{
	public sealed class StandInStore : IStoreController, IExtensionProvider
	{
		/// <summary>The store's catalogue: product id, title and price in yen.</summary>
		static readonly Dictionary<string, (string title, decimal price)> catalogue = new Dictionary<string, (string, decimal)> {
			{ "diamond_60", ("60 Diamonds", 120m) },
			{ "diamond_300", ("300 Diamonds", 600m) },
			{ "diamond_980", ("980 Diamonds", 1800m) },
		};

		static readonly byte[] signingKey = RandomNumberGenerator.GetBytes(32);

		static bool payNext;

		readonly IStoreListener listener;

		public ProductCollection products { get; private set; }

		/// <summary>Only tests call this: the next purchase begun on the store open now is paid instead of cancelled, and only that one.</summary>
		public static void PayNextPurchase() { payNext = true; }

		StandInStore(IStoreListener listener, List<ProductDefinition> definitions)
		{
			this.listener = listener;
			var all = new Product[definitions.Count];
			for (int i = 0; i < all.Length; i++)
			{
				all[i] = new Product(definitions[i]);
				if (catalogue.TryGetValue(definitions[i].id, out var item))
				{
					all[i].availableToPurchase = true;
					all[i].metadata.localizedTitle = item.title;
					all[i].metadata.localizedDescription = string.Empty;
					all[i].metadata.isoCurrencyCode = "JPY";
					all[i].metadata.localizedPrice = item.price;
					all[i].metadata.localizedPriceString = "¥" + item.price.ToString("#,0");
				}
			}
			products = new ProductCollection(all);
		}

		internal static void Initialize(IStoreListener listener, List<ProductDefinition> definitions)
		{
			payNext = false;
			var store = new StandInStore(listener, definitions);
			listener.OnInitialized(store, store);
		}

		public void InitiatePurchase(string productId, string payload)
		{
			bool paid = payNext;
			payNext = false;
			var product = Array.Find(products.all, p => p.definition.id == productId);
			if (product == null || !product.availableToPurchase)
			{
				listener.OnPurchaseFailed(product ?? new Product(new ProductDefinition(productId, ProductType.Consumable)), PurchaseFailureReason.ProductUnavailable);
				return;
			}
			if (!paid)
			{
				listener.OnPurchaseFailed(product, PurchaseFailureReason.UserCancelled);
				return;
			}

			string orderId = "GPA." + Guid.NewGuid().ToString("N");
			string json = JsonSerializer.Serialize(new {
				orderId,
				packageName = Application.bundleIdentifier,
				productId,
				purchaseTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
				purchaseState = 0,
				developerPayload = payload ?? string.Empty,
				purchaseToken = Guid.NewGuid().ToString("N"),
			});
			string googlePayload = JsonSerializer.Serialize(new { json, signature = Sign(json) });
			listener.ProcessPurchase(new PurchaseEventArgs(new Product(product.definition) {
				availableToPurchase = true,
				transactionID = orderId,
				receipt = JsonSerializer.Serialize(new { Store = "GooglePlay", TransactionID = orderId, Payload = googlePayload }),
			}));
		}

		/// <summary>Nothing is kept pending: the store hands no purchase over again.</summary>
		public void ConfirmPendingPurchase(Product product) { }

		/// <summary>Whether this store signed the purchase data: what a game server asks the store about a receipt.</summary>
		public static bool Signed(string json, string signature)
		{
			return json != null && signature == Sign(json);
		}

		internal static string Sign(string json)
		{
			return Convert.ToBase64String(HMACSHA256.HashData(signingKey, Encoding.UTF8.GetBytes(json)));
		}
	}
}
