// Stand-in for Unity IAP (UnityEngine.Purchasing): a billing service that answers unpaid. Every
// purchase the game starts fails; only a test's own call to UnityPurchasing.PayForTest makes the
// store take payment and hand the purchase, with a Google Play receipt, to the game.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using MiniJSON;

namespace UnityEngine.Purchasing {
	public enum ProductType {
		Consumable,
		NonConsumable,
		Subscription
	}

	public enum InitializationFailureReason {
		PurchasingUnavailable,
		NoProductsAvailable,
		AppNotKnown
	}

	public enum PurchaseFailureReason {
		PurchasingUnavailable,
		ExistingPurchasePending,
		ProductUnavailable,
		SignatureInvalid,
		UserCancelled,
		PaymentDeclined,
		DuplicateTransaction,
		Unknown
	}

	public enum PurchaseProcessingResult {
		Complete,
		Pending
	}

	public interface IStoreListener {
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
	}

	public interface IStoreController {
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}

	public interface IExtensionProvider {
	}

	public interface IGooglePlayConfiguration {
		void SetPublicKey(string key);
	}

	public class StandardPurchasingModule {
		private static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

		public static StandardPurchasingModule Instance() {
			return instance;
		}
	}

	public class ConfigurationBuilder : IGooglePlayConfiguration {
		internal readonly List<Product> products = new List<Product>();

		public static ConfigurationBuilder Instance(StandardPurchasingModule module) {
			return new ConfigurationBuilder();
		}

		public T Configure<T>() {
			return (T)(object)this;
		}

		/// <summary>
		/// No receipt is checked against the key here.
		/// </summary>
		public void SetPublicKey(string key) {
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type) {
			products.Add(new Product(new ProductDefinition { id = id, type = type }));
			return this;
		}
	}

	public class ProductDefinition {
		public string id { get; internal set; }
		public ProductType type { get; internal set; }
	}

	/// <summary>
	/// Priced in the currency of this machine's region.
	/// </summary>
	public class ProductMetadata {
		public string isoCurrencyCode {
			get { return RegionInfo.CurrentRegion.ISOCurrencySymbol; }
		}
	}

	public class Product {
		internal Product(ProductDefinition definition) {
			this.definition = definition;
		}

		public ProductDefinition definition { get; }
		public ProductMetadata metadata { get; } = new ProductMetadata();

		public bool availableToPurchase {
			get { return true; }
		}

		public bool hasReceipt {
			get { return receipt != null; }
		}

		public string transactionID { get; internal set; }
		public string receipt { get; internal set; }
	}

	public class ProductCollection {
		internal List<Product> all;

		public Product WithID(string id) {
			return all.FirstOrDefault(product => product.definition.id == id);
		}
	}

	public class PurchaseEventArgs {
		public Product purchasedProduct { get; internal set; }
	}

	public static class UnityPurchasing {
		private static IStoreListener listener;
		private static Store store;

		public static void Initialize(IStoreListener storeListener, ConfigurationBuilder builder) {
			listener = storeListener;
			store = new Store { products = new ProductCollection { all = builder.products } };
			listener.OnInitialized(store, store);
		}

		/// <summary>
		/// Only a test calls this: the store takes payment for the product and hands the purchase to
		/// the listener, with a Unity IAP receipt whose payload is Google Play's json and signature.
		/// </summary>
		public static void PayForTest(string productId) {
			Product product = store.products.WithID(productId);
			product.transactionID = Guid.NewGuid().ToString("N");
			string json = Json.Serialize(new Dictionary<string, object> { { "orderId", product.transactionID }, { "productId", productId }, { "purchaseTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() }, { "purchaseState", 0 } });
			string signature = Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(json)));
			string payload = Json.Serialize(new Dictionary<string, object> { { "json", json }, { "signature", signature } });
			product.receipt = Json.Serialize(new Dictionary<string, object> { { "Store", "GooglePlay" }, { "TransactionID", product.transactionID }, { "Payload", payload } });
			listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
		}

		private class Store : IStoreController, IExtensionProvider {
			public ProductCollection products { get; internal set; }

			public void InitiatePurchase(Product product) {
				listener.OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable);
			}
		}
	}
}
