// Stand-in for Unity IAP (UnityEngine.Purchasing), the app-store billing service. Not rebuilt: it
// lists the products the game asks for with the price, price text and currency code of the game's
// store catalogue (the TextAsset resource "StoreCatalog": {"currency":"USD","price_format":"${0}",
// "products":[{"id":"4_magic_5","price":4.99},...]}); products the catalogue does not hold are
// unavailable. No payment can be taken here: every purchase answers PaymentDeclined. Only a test's
// own call to StandInStore.ApproveOnePurchaseForTest makes one purchase succeed, with a new order
// id. Answers come on the next frame, as the store's do.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using UnityEngine.StandIn;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }

    public enum PurchaseProcessingResult { Complete, Pending }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid,
        UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown
    }

    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public class ProductDefinition
    {
        public string id { get; private set; }
        public ProductType type { get; private set; }

        public ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            this.type = type;
        }
    }

    public class ProductMetadata
    {
        public decimal localizedPrice { get; internal set; }
        public string localizedPriceString { get; internal set; } = string.Empty;
        public string isoCurrencyCode { get; internal set; } = string.Empty;
    }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; internal set; } = new ProductMetadata();
        public bool availableToPurchase { get; internal set; }
        public string transactionID { get; internal set; }
        public string receipt { get; internal set; }
    }

    public class ProductCollection
    {
        public Product[] all { get; internal set; } = new Product[0];

        public Product WithID(string id)
        {
            return all.FirstOrDefault(p => p.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }

        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }
    }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IExtensionProvider { }

    public interface IPurchasingModule { }

    public class StandardPurchasingModule : IPurchasingModule
    {
        private static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

        public static StandardPurchasingModule Instance()
        {
            return instance;
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> definitions = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(IPurchasingModule module, params IPurchasingModule[] modules)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            if (definitions.All(d => d.id != id))
            {
                definitions.Add(new ProductDefinition(id, type));
            }
            return this;
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new StandInStore(listener, builder.definitions);
            ServiceCallbacks.NextFrame(store.Initialize);
        }
    }

    /// <summary>The store behind UnityPurchasing: catalogue lookup and the unpaid answer.</summary>
    public class StandInStore : IStoreController, IExtensionProvider
    {
        private static readonly Dictionary<string, int> approvedForTest = new Dictionary<string, int>();

        static StandInStore()
        {
            Engine.ResetHooks += approvedForTest.Clear;
        }

        /// <summary>
        /// TEST ONLY. Makes the next purchase of this product succeed once, with a new order id.
        /// No game code, start, setting or player command calls it.
        /// </summary>
        public static void ApproveOnePurchaseForTest(string productId)
        {
            approvedForTest.TryGetValue(productId, out int count);
            approvedForTest[productId] = count + 1;
        }

        private readonly IStoreListener listener;
        private readonly List<ProductDefinition> definitions;

        public ProductCollection products { get; } = new ProductCollection();

        internal StandInStore(IStoreListener listener, List<ProductDefinition> definitions)
        {
            this.listener = listener;
            this.definitions = definitions;
        }

        internal void Initialize()
        {
            var catalogue = Resources.Load<TextAsset>("StoreCatalog");
            if (catalogue == null)
            {
                Debug.LogWarning("[Store stand-in] no StoreCatalog resource: purchasing unavailable");
                listener.OnInitializeFailed(InitializationFailureReason.PurchasingUnavailable);
                return;
            }
            using (JsonDocument document = JsonDocument.Parse(catalogue.text))
            {
                JsonElement root = document.RootElement;
                string currency = root.TryGetProperty("currency", out JsonElement c) ? c.GetString() : "USD";
                string format = root.TryGetProperty("price_format", out JsonElement f) ? f.GetString() : "{0} " + currency;
                var prices = new Dictionary<string, decimal>();
                foreach (JsonElement entry in root.GetProperty("products").EnumerateArray())
                {
                    prices[entry.GetProperty("id").GetString()] = entry.GetProperty("price").GetDecimal();
                }
                products.all = definitions.Select(d =>
                {
                    var product = new Product { definition = d };
                    if (prices.TryGetValue(d.id, out decimal price))
                    {
                        product.availableToPurchase = true;
                        product.metadata.localizedPrice = price;
                        product.metadata.localizedPriceString = string.Format(CultureInfo.InvariantCulture, format, price.ToString("0.00", CultureInfo.InvariantCulture));
                        product.metadata.isoCurrencyCode = currency;
                    }
                    return product;
                }).ToArray();
            }
            Debug.Log("[Store stand-in] " + products.all.Count(p => p.availableToPurchase) + " of " + products.all.Length + " products listed");
            if (!products.all.Any(p => p.availableToPurchase))
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            listener.OnInitialized(this, this);
        }

        public void InitiatePurchase(Product product)
        {
            ServiceCallbacks.NextFrame(() =>
            {
                if (product == null || !product.availableToPurchase)
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
                    return;
                }
                string id = product.definition.id;
                if (approvedForTest.TryGetValue(id, out int count) && count > 0)
                {
                    approvedForTest[id] = count - 1;
                    product.transactionID = "STANDIN." + Guid.NewGuid().ToString("N");
                    product.receipt = JsonSerializer.Serialize(new Dictionary<string, string>
                    {
                        { "Store", "fake" }, { "TransactionID", product.transactionID }, { "Payload", "" }
                    });
                    Debug.Log("[Store stand-in] purchase of " + id + " approved by a test, order " + product.transactionID);
                    listener.ProcessPurchase(new PurchaseEventArgs(product));
                    return;
                }
                product.transactionID = null;
                product.receipt = null;
                Debug.Log("[Store stand-in] purchase of " + id + " declined: no payment is taken here");
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
            });
        }
    }
}
