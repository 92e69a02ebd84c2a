// Stands in for Unity IAP (UnityEngine.Purchasing): a local store that offers the configured products and
// answers every purchase unpaid; only a test may switch on StandInStore.CompletePurchases.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
    public enum PurchaseProcessingResult { Complete, Pending }

    public class ProductDefinition
    {
        public ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            storeSpecificId = id;
            this.type = type;
        }

        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; internal set; }
        public string localizedTitle { get; internal set; }
        public string isoCurrencyCode { get; internal set; }
        public decimal localizedPrice { get; internal set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; internal set; }
        public bool availableToPurchase { get; internal set; }
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
        public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }
    }

    public class ProductCollection
    {
        internal ProductCollection(Product[] products) { all = products; }
        public Product[] all { get; private set; }
        public Product WithID(string id) { return all.FirstOrDefault(p => p.definition.id == id); }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
        public Product purchasedProduct { get; private set; }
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

    public interface IStoreExtension { }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IPurchasingModule { }

    public class StandardPurchasingModule : IPurchasingModule
    {
        private static StandardPurchasingModule theInstance = new StandardPurchasingModule();
        public static StandardPurchasingModule Instance() { return theInstance; }
    }

    public class ConfigurationBuilder
    {
        internal List<ProductDefinition> products = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            // Ignores the modules it is given and returns a new builder each call; the store
            // behind it is always StandInStore, whereas Unity IAP picks the store from the module.
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            StandInStore store = new StandInStore(listener, builder.products);
            theListeners.Add(listener.GetType());
            // OnInitialized runs at once, before Initialize returns, and OnInitializeFailed is
            // never called; in Unity IAP initialization is asynchronous and the listener hears
            // back once the store has answered.
            listener.OnInitialized(store, store);
        }

        private static HashSet<Type> theListeners = new HashSet<Type>();

        // A new start (Player.Reset): no listener class keeps the controller of the last start in a static field.
        internal static void Reset()
        {
            foreach (var f in theListeners.SelectMany(t => t.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public)))
            {
                if (f.FieldType == typeof(IStoreController) || f.FieldType == typeof(IExtensionProvider))
                    f.SetValue(null, null);
            }
        }
    }

    public class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
    {
        // Set by tests only: purchases then complete with a signed Google Play receipt instead of being declined.
        public static bool CompletePurchases;
        public static decimal Price = 1.99m;

        private IStoreListener theListener;
        private int theTransactionCount;

        internal StandInStore(IStoreListener listener, List<ProductDefinition> definitions)
        {
            theListener = listener;
            // Every product gets the same Price in USD and its id as its title; Unity IAP fills
            // this metadata from the store's own catalogue.
            products = new ProductCollection(definitions.Select(d => new Product
            {
                definition = d,
                availableToPurchase = true,
                metadata = new ProductMetadata
                {
                    localizedPriceString = "$" + Price.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture),
                    localizedTitle = d.id,
                    isoCurrencyCode = "USD",
                    localizedPrice = Price
                }
            }).ToArray());
        }

        public ProductCollection products { get; private set; }

        public void InitiatePurchase(Product product)
        {
            if (product == null || !product.availableToPurchase)
            {
                theListener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
                return;
            }
            if (!CompletePurchases)
            {
                Debug.Log("[Store] Payment declined: " + product.definition.id);
                theListener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                return;
            }
            theTransactionCount++;
            string orderId = "GPA.0000-" + DateTime.UtcNow.Ticks + "-" + theTransactionCount;
            string json = JsonSerializer.Serialize(new Dictionary<string, object>
            {
                { "orderId", orderId }, { "packageName", Application.identifier }, { "productId", product.definition.id },
                { "purchaseTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() }, { "purchaseState", 0 }, { "purchaseToken", orderId }
            });
            string payload = JsonSerializer.Serialize(new Dictionary<string, string> { { "json", json }, { "signature", Sign(json, GooglePlayTangle.Data()) } });
            product.transactionID = orderId;
            product.receipt = JsonSerializer.Serialize(new Dictionary<string, string> { { "Store", "GooglePlay" }, { "TransactionID", orderId }, { "Payload", payload } });
            // The listener's result is ignored: a Pending purchase is neither held nor delivered
            // again, and this controller has no ConfirmPendingPurchase as Unity IAP's does.
            theListener.ProcessPurchase(new PurchaseEventArgs(product));
        }

        /// <summary>
        /// An HMAC-SHA256 keyed with the tangle bytes; Google Play signs purchase data with RSA,
        /// and Unity IAP checks that signature with the app's public key.
        /// </summary>
        internal static string Sign(string data, byte[] key)
        {
            using (HMACSHA256 hmac = new HMACSHA256(key))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(data)));
            }
        }

        public T GetExtension<T>() where T : IStoreExtension
        {
            return this is T ? (T)(object)this : default(T);
        }

        // Replays the owned products that are not consumed, then reports success.
        public void RestoreTransactions(Action<bool> callback)
        {
            foreach (Product p in products.all.Where(p => p.hasReceipt && p.definition.type != ProductType.Consumable))
            {
                theListener.ProcessPurchase(new PurchaseEventArgs(p));
            }
            callback(true);
        }
    }
}

namespace UnityEngine.Purchasing.Security
{
    public class IAPSecurityException : Exception
    {
        public IAPSecurityException(string message) : base(message) { }
    }

    public enum GooglePurchaseState { Purchased, Cancelled, Refunded }

    public interface IPurchaseReceipt
    {
        string productID { get; }
        string transactionID { get; }
        DateTime purchaseDate { get; }
    }

    public class GooglePlayReceipt : IPurchaseReceipt
    {
        public string productID { get; internal set; }
        public string transactionID { get; internal set; }
        public string packageName { get; internal set; }
        public string purchaseToken { get; internal set; }
        public DateTime purchaseDate { get; internal set; }
        public GooglePurchaseState purchaseState { get; internal set; }
    }

    public class CrossPlatformValidator
    {
        private byte[] theGoogleKey;
        private string theAppId;

        /// <summary>
        /// The Apple certificate is not kept: only Google Play receipts pass, while Unity IAP's
        /// validator also checks App Store receipts.
        /// </summary>
        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
        {
            theGoogleKey = googlePublicKey;
            theAppId = appBundleId;
        }

        // Reads a unified receipt; a Google Play one must carry purchase data signed with the store's key for this app.
        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            try
            {
                JsonElement receipt = JsonDocument.Parse(unityIAPReceipt).RootElement;
                if (receipt.GetProperty("Store").GetString() != "GooglePlay")
                {
                    throw new IAPSecurityException("Store not supported: " + receipt.GetProperty("Store").GetString());
                }
                JsonElement payload = JsonDocument.Parse(receipt.GetProperty("Payload").GetString()).RootElement;
                string json = payload.GetProperty("json").GetString();
                // Only the base IAPSecurityException is thrown here; Unity IAP throws subclasses
                // such as InvalidSignatureException, so a catch of a subclass never runs against
                // this stub.
                if (payload.GetProperty("signature").GetString() != StandInStore.Sign(json, theGoogleKey))
                {
                    throw new IAPSecurityException("Invalid signature");
                }
                JsonElement data = JsonDocument.Parse(json).RootElement;
                if (data.GetProperty("packageName").GetString() != theAppId)
                {
                    throw new IAPSecurityException("Invalid bundle id");
                }
                return new IPurchaseReceipt[]
                {
                    new GooglePlayReceipt
                    {
                        productID = data.GetProperty("productId").GetString(),
                        transactionID = data.GetProperty("orderId").GetString(),
                        packageName = data.GetProperty("packageName").GetString(),
                        purchaseToken = data.GetProperty("purchaseToken").GetString(),
                        purchaseDate = DateTimeOffset.FromUnixTimeMilliseconds(data.GetProperty("purchaseTime").GetInt64()).UtcDateTime,
                        purchaseState = (GooglePurchaseState)data.GetProperty("purchaseState").GetInt32()
                    }
                };
            }
            catch (Exception e) when (!(e is IAPSecurityException))
            {
                throw new IAPSecurityException("Malformed receipt: " + e.Message);
            }
        }
    }
}
