// Stand-in of Unity IAP (UnityEngine.Purchasing): the device's store (Google Play on Android, the App
// Store on iPhone). Initialize answers on the next frame with the products asked for, priced from
// UnityPurchasing.Prices. Billing answers unpaid: a purchase fails with PaymentDeclined unless a
// test's own call set UnityPurchasing.TestApprovePurchases, in which case the store signs a receipt
// that CrossPlatformValidator accepts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable, NonConsumable, Subscription }

	public enum PurchaseProcessingResult { Complete, Pending }

	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

	public enum PurchaseFailureReason
	{
		PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid,
		UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown
	}

	public static class GooglePlay
	{
		public const string Name = "GooglePlay";
	}

	public static class AppleAppStore
	{
		public const string Name = "AppleAppStore";
	}

	/// <summary>Store-specific ids of a product, by store name.</summary>
	public class IDs : IEnumerable<KeyValuePair<string, string>>
	{
		private readonly Dictionary<string, string> mByStore = new Dictionary<string, string>();

		public void Add(string id, params string[] stores)
		{
			foreach (string store in stores) mByStore[store] = id;
		}

		internal string ForStore(string store)
		{
			string id;
			return mByStore.TryGetValue(store, out id) ? id : null;
		}

		public IEnumerator<KeyValuePair<string, string>> GetEnumerator() { return mByStore.GetEnumerator(); }

		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public interface IPurchasingModule { }

	public class StandardPurchasingModule : IPurchasingModule
	{
		private static StandardPurchasingModule sInstance;

		private StandardPurchasingModule() { }

		public static StandardPurchasingModule Instance()
		{
			return sInstance ?? (sInstance = new StandardPurchasingModule());
		}

		/// <summary>The store of the platform the game runs on.</summary>
		internal static string StoreName
		{
			get { return Application.platform == RuntimePlatform.IPhonePlayer ? AppleAppStore.Name : GooglePlay.Name; }
		}
	}

	public class ProductDefinition
	{
		public ProductDefinition(string id, string storeSpecificId, ProductType type)
		{
			this.id = id;
			this.storeSpecificId = storeSpecificId;
			this.type = type;
		}

		public string id { get; private set; }
		public string storeSpecificId { get; private set; }
		public ProductType type { get; private set; }
	}

	public class ProductMetadata
	{
		public ProductMetadata(string localizedPriceString)
		{
			this.localizedPriceString = localizedPriceString;
		}

		public string localizedPriceString { get; private set; }
	}

	public class Product
	{
		internal Product(ProductDefinition definition, ProductMetadata metadata)
		{
			this.definition = definition;
			this.metadata = metadata;
			// Every product is offered in this stub; Unity IAP sets this from what the store
			// reports.
			availableToPurchase = true;
		}

		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; internal set; }
		public bool availableToPurchase { get; internal set; }
		public string transactionID { get; internal set; }
		public string receipt { get; internal set; }
	}

	public class ProductCollection
	{
		private readonly List<Product> mProducts;

		internal ProductCollection(List<Product> products) { mProducts = products; }

		public Product[] all { get { return mProducts.ToArray(); } }

		public Product WithID(string id) { return mProducts.Find(p => p.definition.id == id); }

	}

	public class ConfigurationBuilder
	{
		private readonly List<ProductDefinition> mProducts = new List<ProductDefinition>();

		private ConfigurationBuilder() { }

		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
		{
			// Both module arguments are ignored in this stub, and the store comes from the
			// platform through StandardPurchasingModule.StoreName; Unity IAP builds its
			// configuration from the modules given.
			return new ConfigurationBuilder();
		}

		public ICollection<ProductDefinition> products { get { return mProducts; } }

		public ConfigurationBuilder AddProduct(string id, ProductType type) { return AddProduct(id, type, null); }

		/// <summary>A product added twice keeps its first definition.</summary>
		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
		{
			if (mProducts.Exists(p => p.id == id)) return this;
			string storeId = storeIDs != null ? storeIDs.ForStore(StandardPurchasingModule.StoreName) : null;
			mProducts.Add(new ProductDefinition(id, storeId ?? id, type));
			return this;
		}
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
		void InitiatePurchase(string productId);
		void ConfirmPendingPurchase(Product product);
	}

	/// <summary>
	/// Empty in this stub, unlike Unity IAP, whose provider offers GetExtension for store-specific
	/// extensions.
	/// </summary>
	public interface IExtensionProvider { }

	public class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }

		public Product purchasedProduct { get; private set; }
	}

	public interface IStoreListener
	{
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
	}

	public static class UnityPurchasing
	{
		/// <summary>The store's localized price text by product id or store-specific id; set by the host or a test.</summary>
		public static readonly Dictionary<string, string> Prices = new Dictionary<string, string>();
		/// <summary>Price text of a product that Prices does not name.</summary>
		public static string DefaultPrice = "$0.99";
		/// <summary>Set by a test's own call: purchases are paid (a signed receipt) instead of declined.</summary>
		public static bool TestApprovePurchases;

		/// <summary>Answers on the next frame: OnInitialized with a controller holding the products asked for.</summary>
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			List<Product> products = new List<Product>();
			foreach (ProductDefinition d in builder.products)
				products.Add(new Product(d, new ProductMetadata(PriceOf(d))));
			StoreController controller = new StoreController(listener, products);
			EngineHost.RunOnMainThread(() =>
			{
				if (products.Count == 0) listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
				else listener.OnInitialized(controller, controller);
			});
		}

		private static string PriceOf(ProductDefinition d)
		{
			string price;
			if (Prices.TryGetValue(d.storeSpecificId, out price) || Prices.TryGetValue(d.id, out price)) return price;
			return DefaultPrice;
		}

		private sealed class StoreController : IStoreController, IExtensionProvider
		{
			private readonly IStoreListener mListener;
			private readonly ProductCollection mProducts;
			private bool mPurchasing;

			public StoreController(IStoreListener listener, List<Product> products)
			{
				mListener = listener;
				mProducts = new ProductCollection(products);
			}

			public ProductCollection products { get { return mProducts; } }

			public void InitiatePurchase(string productId)
			{
				Product product = mProducts.WithID(productId);
				if (product == null)
				{
					Debug.LogError("Unable to purchase unknown product with id: " + productId);
					return;
				}
				InitiatePurchase(product);
			}

			public void InitiatePurchase(Product product)
			{
				if (mPurchasing)
				{
					EngineHost.RunOnMainThread(() => mListener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending));
					return;
				}
				mPurchasing = true;
				EngineHost.RunOnMainThread(() =>
				{
					mPurchasing = false;
					if (!TestApprovePurchases)
					{
						mListener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
						return;
					}
					product.transactionID = Store.NewTransactionId();
					product.receipt = Store.Receipt(product);
					// The result of ProcessPurchase is ignored in this stub, unlike Unity IAP,
					// which keeps a purchase answered with Pending open until
					// ConfirmPendingPurchase is called.
					mListener.ProcessPurchase(new PurchaseEventArgs(product));
				});
			}

			/// <summary>
			/// Does nothing in this stub; in Unity IAP it finishes a transaction that
			/// ProcessPurchase left Pending.
			/// </summary>
			public void ConfirmPendingPurchase(Product product) { }
		}
	}

	/// <summary>The stand-in store's signing keys and receipts: Unity IAP's unified receipt
	/// {"Store","TransactionID","Payload"}, whose payload holds the purchase data and its signature.</summary>
	internal static class Store
	{
		private static RSA sGoogleKey;
		private static RSA sAppleKey;

		internal static RSA KeyOf(string store)
		{
			lock (typeof(Store))
			{
				if (store == AppleAppStore.Name) return sAppleKey ?? (sAppleKey = RSA.Create(2048));
				return sGoogleKey ?? (sGoogleKey = RSA.Create(2048));
			}
		}

		internal static string NewTransactionId()
		{
			return "GPA." + Guid.NewGuid().ToString("N").Substring(0, 20).ToUpperInvariant();
		}

		internal static string Receipt(Product product)
		{
			string store = StandardPurchasingModule.StoreName;
			string data = JsonSerializer.Serialize(new Dictionary<string, object>
			{
				{ "orderId", product.transactionID },
				{ "packageName", Application.bundleIdentifier },
				{ "productId", product.definition.storeSpecificId },
				{ "purchaseTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() },
				{ "purchaseState", 0 },
				{ "purchaseToken", Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N") },
			});
			byte[] signature = KeyOf(store).SignData(Encoding.UTF8.GetBytes(data), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
			string payload = JsonSerializer.Serialize(new Dictionary<string, string>
			{
				{ "json", data },
				{ "signature", Convert.ToBase64String(signature) },
			});
			return JsonSerializer.Serialize(new Dictionary<string, string>
			{
				{ "Store", store },
				{ "TransactionID", product.transactionID },
				{ "Payload", payload },
			});
		}
	}
}
