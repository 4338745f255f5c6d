// Stand-in for Unity IAP (billing). The store answers unpaid: every purchase fails and every receipt
// is refused, unless a test's own call sets StandInStore.paid. Prices and currency come from a small
// catalogue. Answers arrive on the next frame, as a store's do. The tangle data holds no key.
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing.Security;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public class ProductDefinition
    {
        public string id { get; internal set; }
        /// <summary>
        /// Always the same as id here; in Unity IAP a product can carry a different identifier for
        /// each store.
        /// </summary>
        public string storeSpecificId { get { return id; } }
    }

    public class ProductMetadata
    {
        public decimal localizedPrice { get; internal set; }
        public string isoCurrencyCode { get; internal set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; } = new ProductDefinition();
        public ProductMetadata metadata { get; } = new ProductMetadata();
        public string receipt { get; internal set; }
        /// <summary>
        /// Always true here, whereas Unity IAP reports whether the store currently offers the
        /// product.
        /// </summary>
        public bool availableToPurchase { get { return true; } }
        public override string ToString() { return definition.id; }
    }

    public class ProductCollection
    {
        internal readonly List<Product> all = new List<Product>();
        public Product WithID(string id) { return all.Find(p => p.definition.id == id); }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
        public Product purchasedProduct { get; }
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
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
        public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<string> ids = new List<string>();

        /// <summary>
        /// Both modules are ignored here; Unity IAP builds its configuration from the modules
        /// passed in.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }

        /// <summary>
        /// The product type is dropped here, while Unity IAP records it in the product's
        /// definition.
        /// </summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            ids.Add(id);
            return this;
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new Store(listener);
            foreach (string id in builder.ids)
            {
                Product p = StandInStore.Find(id);
                if (p != null) store.products.all.Add(p);
            }
            Engine.NextFrame(() =>
            {
                if (store.products.all.Count == 0) listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                else listener.OnInitialized(store, store);
            });
        }

        class Store : IStoreController, IExtensionProvider, IAppleExtensions
        {
            readonly IStoreListener _listener;
            public Store(IStoreListener listener) { _listener = listener; }
            public ProductCollection products { get; } = new ProductCollection();

            public void InitiatePurchase(Product product)
            {
                // The PurchaseProcessingResult that ProcessPurchase returns is discarded here, so
                // Pending acts like Complete; Unity IAP keeps a Pending purchase open until it is
                // confirmed.
                StandInStore.Purchase(product, p => _listener.ProcessPurchase(new PurchaseEventArgs(p)), _listener.OnPurchaseFailed);
            }

            public T GetExtension<T>() where T : IStoreExtension { return (T)(object)this; }

            /// <summary>Nothing was ever paid for, so nothing is restored.</summary>
            public void RestoreTransactions(Action<bool> callback) { Engine.NextFrame(() => callback(true)); }
        }
    }

    public static class StandInStore
    {
        /// <summary>False: the store is unpaid. Only a test's own call sets it.</summary>
        public static bool paid;

        static readonly Dictionary<string, decimal> _catalogue = new Dictionary<string, decimal>
        {
            { "gummies_a", 0.99m }, { "gummies_b", 3.99m }, { "gummies_c", 6.99m }, { "gummies_d", 19.99m },
            { "gummies_e", 39.99m }, { "gummies_f", 79.99m }, { "gummies_g", 99.99m },
            { "starterpack_a", 4.99m }, { "starterpack_b", 9.99m },
        };
        internal static readonly Dictionary<string, string> receipts = new Dictionary<string, string>();

        internal static void Reset() { paid = false; receipts.Clear(); }

        internal static Product Find(string id)
        {
            if (id == null || !_catalogue.TryGetValue(id, out decimal price)) return null;
            var p = new Product();
            p.definition.id = id;
            p.metadata.localizedPrice = price;
            p.metadata.isoCurrencyCode = "USD";
            return p;
        }

        /// <summary>Unpaid, the purchase fails; paid, the product arrives with a receipt.</summary>
        internal static void Purchase(Product product, Action<Product> complete, Action<Product, PurchaseFailureReason> failed)
        {
            Engine.NextFrame(() =>
            {
                if (product == null || !paid)
                {
                    Debug.Log("[Store] Payment declined; " + product);
                    if (failed != null) failed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                string transaction = Guid.NewGuid().ToString("N");
                receipts[transaction] = product.definition.id;
                // The receipt is just the transaction id here; Unity IAP gives a JSON receipt
                // holding the store name, transaction id and payload.
                product.receipt = transaction;
                if (complete != null) complete(product);
            });
        }
    }

    /// <summary>A store button: a tap purchases its product.</summary>
    public class IAPButton : MonoBehaviour
    {
        public string productId;
        public Action<Product> onPurchaseComplete;
        public Action<Product, PurchaseFailureReason> onPurchaseFailed;

        public bool IsReady() { return StandInStore.Find(productId) != null; }
        public decimal GetPrice() { return StandInStore.Find(productId).metadata.localizedPrice; }
        public string GetCurrencyCode() { return StandInStore.Find(productId).metadata.isoCurrencyCode; }

        public void PurchaseProduct() { StandInStore.Purchase(StandInStore.Find(productId), onPurchaseComplete, onPurchaseFailed); }
    }
}

namespace UnityEngine.Purchasing.Security
{
    public class IAPSecurityException : Exception
    {
        public IAPSecurityException(string message) : base(message) { }
    }

    public interface IPurchaseReceipt
    {
        string productID { get; }
        DateTime purchaseDate { get; }
        string transactionID { get; }
    }

    public class CrossPlatformValidator
    {
        /// <summary>
        /// The keys and bundle id are ignored here; the Unity IAP validator checks receipt
        /// signatures against them.
        /// </summary>
        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId) { }

        /// <summary>Accepts only a receipt the store issued while paid.</summary>
        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            if (!StandInStore.paid || unityIAPReceipt == null || !StandInStore.receipts.TryGetValue(unityIAPReceipt, out string id))
                throw new IAPSecurityException("Receipt refused");
            return new IPurchaseReceipt[] { new Receipt { productID = id, purchaseDate = DateTime.Now, transactionID = unityIAPReceipt } };
        }

        class Receipt : IPurchaseReceipt
        {
            public string productID { get; set; }
            public DateTime purchaseDate { get; set; }
            public string transactionID { get; set; }
        }
    }

    /// <summary>Holds no key.</summary>
    public static class GooglePlayTangle
    {
        public static byte[] Data() { return new byte[0]; }
    }

    /// <summary>Holds no key.</summary>
    public static class AppleTangle
    {
        public static byte[] Data() { return new byte[0]; }
    }
}
