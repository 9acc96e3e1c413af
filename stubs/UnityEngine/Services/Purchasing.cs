// Stand-in for the in-app purchasing service (no store here): initialises with the caller's products; every purchase is declined unless a test sets UnityPurchasing.TestPays.
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing.Extension
{
	public interface IPurchasingModule { }
}

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable, NonConsumable, Subscription }
	public enum PurchaseProcessingResult { Complete, Pending }
	public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

	public interface IStoreExtension { }
	public interface IAppleExtensions : IStoreExtension { void RestoreTransactions(Action<bool> callback); }
	public interface IExtensionProvider { T GetExtension<T>() where T : IStoreExtension; }

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
		void InitiatePurchase(string productId);
		void ConfirmPendingPurchase(Product product);
	}

	public interface IStoreListener
	{
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
	}

	public class ProductDefinition
	{
		public ProductDefinition(string id, ProductType type) { this.id = storeSpecificId = id; this.type = type; }
		public string id { get; private set; }
		public string storeSpecificId { get; private set; }
		public ProductType type { get; private set; }
	}

	public class ProductMetadata
	{
		/// <summary>
		/// This is a fixed string in this stub, while Unity gives the store's localized price.
		/// </summary>
		public string localizedPriceString { get { return "0.00 USD (stand-in)"; } }
	}

	public class Product
	{
		internal Product(ProductDefinition d) { definition = d; metadata = new ProductMetadata(); }
		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		/// <summary>
		/// This is always true in this stub, while in Unity it follows what the store reports.
		/// </summary>
		public bool availableToPurchase { get { return true; } }
		public bool hasReceipt { get { return receipt != null; } }
		public string receipt { get; internal set; }
		public string transactionID { get; internal set; }
	}

	public class ProductCollection
	{
		internal readonly List<Product> list = new List<Product>();
		public Product[] all { get { return list.ToArray(); } }
		public Product WithID(string id) { return list.Find(p => p.definition.id == id); }
	}

	public class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product p) { purchasedProduct = p; }
		public Product purchasedProduct { get; private set; }
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		static StandardPurchasingModule instance;
		public static StandardPurchasingModule Instance() { return instance ?? (instance = new StandardPurchasingModule()); }
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> products = new List<ProductDefinition>();
		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			products.RemoveAll(p => p.id == id);
			products.Add(new ProductDefinition(id, type));
			return this;
		}
	}

	public abstract class UnityPurchasing
	{
		// Only tests set this: purchases then succeed; otherwise every purchase answers PaymentDeclined.
		public static bool TestPays;

		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			var store = new Store(listener);
			foreach (var d in builder.products) store.products.list.Add(new Product(d));
			Later.Run(() => listener.OnInitialized(store, store));
		}

		class Store : IStoreController, IExtensionProvider, IAppleExtensions
		{
			readonly IStoreListener listener;
			int transactions;
			public Store(IStoreListener l) { listener = l; products = new ProductCollection(); }
			public ProductCollection products { get; private set; }
			public T GetExtension<T>() where T : IStoreExtension { return this is T ? (T)(object)this : default(T); }
			/// <summary>
			/// This always reports failure, later, and restores nothing, while Unity reports the
			/// outcome of the store's restore.
			/// </summary>
			public void RestoreTransactions(Action<bool> callback) { Later.Run(() => callback(false)); }
			public void InitiatePurchase(string productId) { InitiatePurchase(products.WithID(productId)); }
			/// <summary>
			/// This does nothing in this stub, while in Unity it completes a purchase that was left
			/// Pending.
			/// </summary>
			public void ConfirmPendingPurchase(Product product) { }

			public void InitiatePurchase(Product product)
			{
				if (product == null) return;
				bool pays = TestPays;
				EngineLoop.Out.WriteLine("purchase: " + product.definition.id + (pays ? " (test pays)" : " declined"));
				Later.Run(() =>
				{
					if (!pays) { listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined); return; }
					product.transactionID = "stand-in-" + (++transactions);
					product.receipt = "{\"Store\":\"stand-in\",\"TransactionID\":\"" + product.transactionID + "\"}";
					// The value ProcessPurchase returns is ignored here, so returning Pending
					// changes nothing. In Unity a Pending purchase stays open until
					// ConfirmPendingPurchase.
					listener.ProcessPurchase(new PurchaseEventArgs(product));
				});
			}
		}
	}
}
