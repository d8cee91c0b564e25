// Plain stand-in for Unity IAP (UnityEngine.Purchasing), the billing service: products come from
// the ConfigurationBuilder, Initialize answers OnInitialized on a later frame, and EVERY purchase
// answers unpaid (OnPurchaseFailed, PaymentDeclined) on a later frame. Only a test's own call to
// BillingHost.ApproveNextPurchase() makes the next purchase succeed. The device is taken to be an
// Android phone, so a product's store-specific id is its Google Play id when it has one.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing.Extension
{
    public interface IPurchasingModule
    {
    }
}

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable,
        Subscription
    }

    public enum PurchaseProcessingResult
    {
        Complete,
        Pending
    }

    public enum PurchaseFailureReason
    {
        ExistingPurchasePending,
        PaymentDeclined
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable,
        NoProductsAvailable
    }

    public class GooglePlay
    {
        public const string Name = "GooglePlay";
    }

    public class AppleAppStore
    {
        public const string Name = "AppleAppStore";
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

        public static StandardPurchasingModule Instance()
        {
            return instance;
        }
    }

    public class IDs
    {
        readonly Dictionary<string, string> byStore = new Dictionary<string, string>();

        public void Add(string id, params string[] stores)
        {
            foreach (string store in stores)
            {
                byStore[store] = id;
            }
        }

        internal string For(string store) => byStore.TryGetValue(store, out string id) ? id : null;
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        ConfigurationBuilder()
        {
        }

        /// <summary>
        /// The modules are ignored. Each call returns a new, empty builder that keeps only the
        /// products added to it.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs = null)
        {
            string storeId = storeIDs?.For(GooglePlay.Name) ?? id;
            products.RemoveAll(p => p.id == id);
            products.Add(new ProductDefinition(id, storeId, type));
            return this;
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

        public string id { get; }
        public string storeSpecificId { get; }
        public ProductType type { get; }
    }

    public class ProductMetadata
    {
        public ProductMetadata(string priceString, string currencyCode, decimal localizedPrice)
        {
            localizedPriceString = priceString;
            isoCurrencyCode = currencyCode;
            this.localizedPrice = localizedPrice;
        }

        public string localizedPriceString { get; }
        public string isoCurrencyCode { get; }
        public decimal localizedPrice { get; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata;
        }

        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        public bool hasReceipt => !string.IsNullOrEmpty(receipt);
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
    }

    /// <summary>
    /// Only all is offered. Unity IAP's ProductCollection also looks products up by id through
    /// WithID.
    /// </summary>
    public class ProductCollection
    {
        readonly Product[] products;

        internal ProductCollection(Product[] products)
        {
            this.products = products;
        }

        public Product[] all => products;
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; }
    }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    /// <summary>
    /// Empty in this stub, so GetExtension, which Unity IAP uses to reach store-specific
    /// extensions, is not available on the controller passed to OnInitialized.
    /// </summary>
    public interface IExtensionProvider
    {
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var definitions = builder.products.ToArray();
            ServiceQueue.Later(() =>
            {
                if (BillingHost.InitializeFails || definitions.Length == 0)
                {
                    listener.OnInitializeFailed(BillingHost.InitializeFails
                        ? InitializationFailureReason.PurchasingUnavailable
                        : InitializationFailureReason.NoProductsAvailable);
                    return;
                }
                var products = Array.ConvertAll(definitions, BillingHost.MakeProduct);
                var store = new StoreController(listener, new ProductCollection(products));
                listener.OnInitialized(store, store);
            });
        }
    }

    class StoreController : IStoreController, IExtensionProvider
    {
        readonly IStoreListener listener;
        bool pending;

        public StoreController(IStoreListener listener, ProductCollection products)
        {
            this.listener = listener;
            this.products = products;
        }

        public ProductCollection products { get; }

        public void InitiatePurchase(Product product)
        {
            if (pending)
            {
                ServiceQueue.Later(() => listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending));
                return;
            }
            pending = true;
            bool approved = BillingHost.approveNext;
            BillingHost.approveNext = false;
            ServiceQueue.Later(() =>
            {
                pending = false;
                if (!approved)
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                string transaction = "GPA.0000-" + (++BillingHost.transactions).ToString("D4", CultureInfo.InvariantCulture);
                product.transactionID = transaction;
                // The Payload field holds only the store-specific id in this stub. On Google Play,
                // Unity IAP puts the purchase JSON and its signature there, so code that reads
                // those from the receipt finds nothing.
                product.receipt = "{\"Store\":\"GooglePlay\",\"TransactionID\":\"" + transaction
                    + "\",\"Payload\":\"" + product.definition.storeSpecificId + "\"}";
                // The returned PurchaseProcessingResult is ignored, so Pending leaves nothing
                // awaiting confirmation. Unity IAP keeps a Pending purchase open until the store
                // controller confirms it, and this controller has no ConfirmPendingPurchase.
                listener.ProcessPurchase(new PurchaseEventArgs(product));
            });
        }
    }

    // Host/test side of the billing stand-in (not part of Unity IAP): product prices and the test's
    // approval of the next purchase.
    public static class BillingHost
    {
        static readonly Dictionary<string, (string text, decimal price, string iso)> prices = new Dictionary<string, (string, decimal, string)>();
        internal static bool approveNext;
        internal static int transactions;

        static BillingHost()
        {
            EngineHost.ResetHook += () =>
            {
                prices.Clear();
                approveNext = false;
                InitializeFails = false;
                transactions = 0;
            };
        }

        // When true, the next Initialize answers OnInitializeFailed(PurchasingUnavailable).
        public static bool InitializeFails { get; set; }

        // Price of a product (by product id) reported from the next Initialize: the store's localized
        // price string, the price and its currency; unset = "$0.99", 0.99 USD.
        public static void SetPrice(string productId, string priceString, decimal price, string isoCurrencyCode)
        {
            prices[productId] = (priceString, price, isoCurrencyCode);
        }

        // Makes the next purchase succeed (ProcessPurchase with a receipt and a transaction id).
        public static void ApproveNextPurchase()
        {
            approveNext = true;
        }

        internal static Product MakeProduct(ProductDefinition definition)
        {
            if (!prices.TryGetValue(definition.id, out var p))
            {
                p = ("$0.99", 0.99m, "USD");
            }
            var metadata = new ProductMetadata(p.text, p.iso, p.price);
            return new Product(definition, metadata);
        }
    }
}
