// Stand-in for Unity IAP (UnityEngine.Purchasing): the listener interface, products and the
// configuration the game builds. The store behind it is StandInStore.
namespace UnityEngine.Purchasing
{
	/// <summary>
	/// Defines the listener and controller contracts, product data and a builder that collects
	/// product definitions for UnityPurchasing.Initialize to hand to StandInStore.
	/// </summary>
	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(string productId, string payload);
		void ConfirmPendingPurchase(Product product);
	}

	/// <summary>
	/// Has no members in this stub, whereas Unity's offers GetExtension.
	/// </summary>
	public interface IExtensionProvider { }

	public interface IGooglePlayConfiguration
	{
		void SetPublicKey(string key);
	}

	/// <summary>
	/// Only Consumable exists here; Unity also has NonConsumable and Subscription.
	/// </summary>
	public enum ProductType { Consumable }

	public enum PurchaseProcessingResult { Complete, Pending }

	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

	public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, Unknown }

	public class ProductDefinition
	{
		internal ProductDefinition(string id, ProductType type) { this.id = storeSpecificId = id; this.type = type; }

		public string id { get; private set; }
		public string storeSpecificId { get; private set; }
		public ProductType type { get; private set; }
	}

	public class ProductMetadata
	{
		public string localizedTitle { get; internal set; }
		public string localizedDescription { get; internal set; }
		public string isoCurrencyCode { get; internal set; }
		public decimal localizedPrice { get; internal set; }
		public string localizedPriceString { get; internal set; }
	}

	public class Product
	{
		internal Product(ProductDefinition definition) { this.definition = definition; metadata = new ProductMetadata(); }

		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		public bool availableToPurchase { get; internal set; }
		public string transactionID { get; internal set; }
		public string receipt { get; internal set; }
	}

	public class ProductCollection
	{
		internal ProductCollection(Product[] all) { this.all = all; }

		public Product[] all { get; private set; }
	}

	public class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }

		public Product purchasedProduct { get; private set; }
	}

	public class StandardPurchasingModule
	{
		public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
	}

	/// <summary>The products the game asks the store for.</summary>
	public class ConfigurationBuilder : IGooglePlayConfiguration
	{
		internal readonly System.Collections.Generic.List<ProductDefinition> products = new System.Collections.Generic.List<ProductDefinition>();

		public static ConfigurationBuilder Instance(StandardPurchasingModule module) { return new ConfigurationBuilder(); }

		public T Configure<T>() { return (T)(object)this; }

		/// <summary>The stand-in store signs its receipts with its own key, so Google's key is not needed.</summary>
		public void SetPublicKey(string key) { }

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			products.Add(new ProductDefinition(id, type));
			return this;
		}
	}

	public static class UnityPurchasing
	{
		/// <summary>
		/// The listener gets OnInitialized before this returns, unlike Unity, where initialization
		/// finishes later.
		/// </summary>
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder) { StandInStore.Initialize(listener, builder.products); }
	}
}
