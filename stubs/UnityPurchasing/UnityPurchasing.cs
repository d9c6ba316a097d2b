// Stand-in for Unity IAP (UnityEngine.Purchasing), a billing service. Initialisation succeeds on a
// later frame with a product for each id the code registered (a plain price); a purchase fails as
// not paid on a later frame, unless a test's own call has approved it (StandInStore), when
// ProcessPurchase gets the product with a receipt and a transaction id.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine.StandIn;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// Unlike Unity IAP, this stub has no Subscription type.
    /// </summary>
    public enum ProductType { Consumable, NonConsumable }

    public enum PurchaseProcessingResult { Complete, Pending }

    public enum PurchaseFailureReason { UserCancelled, PaymentDeclined }

    /// <summary>
    /// This enum has no members, unlike Unity IAP's, which names reasons such as
    /// PurchasingUnavailable, and nothing here calls OnInitializeFailed.
    /// </summary>
    public enum InitializationFailureReason { }

    public enum AppleStorePromotionVisibility { Hide }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>();
    }

    public interface IAppleConfiguration
    {
        void SetApplePromotionalPurchaseInterceptorCallback(Action<Product> callback);
    }

    public interface IAppleExtensions
    {
        void RestoreTransactions(Action<bool> callback);
        void SetStorePromotionVisibility(Product product, AppleStorePromotionVisibility visible);
        void ContinuePromotionalPurchases();
    }

    public class StandardPurchasingModule
    {
        private StandardPurchasingModule() { }
        public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> _products = new List<ProductDefinition>();
        internal readonly AppleStore _apple = new AppleStore();

        private ConfigurationBuilder() { }

        public static ConfigurationBuilder Instance(StandardPurchasingModule module) { return new ConfigurationBuilder(); }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            _products.RemoveAll(p => p.id == id);
            _products.Add(new ProductDefinition(id, type));
            return this;
        }

        public T Configure<T>() { return (T)(object)_apple; }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var controller = new StoreController(listener, builder._products.Select(d => new Product(d)).ToArray());
            Engine.Post(() => listener.OnInitialized(controller, builder._apple));
        }
    }

    public class ProductDefinition
    {
        internal ProductDefinition(string id, ProductType type) { this.id = id; storeSpecificId = id; this.type = type; }
        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }
    }

    public class ProductMetadata
    {
        public decimal localizedPrice { get; internal set; }
        public string localizedPriceString { get; internal set; }
        public string isoCurrencyCode { get; internal set; }
        public string localizedTitle { get; internal set; }
        public string localizedDescription { get; internal set; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
            metadata = new ProductMetadata
            {
                localizedPrice = 0.99m, localizedPriceString = "$0.99", isoCurrencyCode = "USD",
                localizedTitle = definition.id, localizedDescription = string.Empty
            };
        }

        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        /// <summary>
        /// This is always true here, while in Unity IAP it depends on what the store returned for
        /// the product.
        /// </summary>
        public bool availableToPurchase { get { return true; } }
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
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

    internal sealed class StoreController : IStoreController
    {
        private readonly IStoreListener _listener;

        internal StoreController(IStoreListener listener, Product[] products)
        {
            _listener = listener;
            this.products = new ProductCollection(products);
        }

        public ProductCollection products { get; private set; }

        public void InitiatePurchase(Product product)
        {
            if (!StandInStore.TakeApproval())
            {
                Engine.Post(() => _listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined));
                return;
            }
            string id = "GPA.STANDIN-" + StandInStore.NextTransaction();
            string data = JsonConvert.SerializeObject(new { orderId = id, productId = product.definition.id, purchaseToken = id, purchaseState = 0 });
            string payload = JsonConvert.SerializeObject(new { json = data, signature = "stand-in" });
            product.transactionID = id;
            // The receipt always has the Google Play shape, whatever the platform, while Unity IAP
            // builds it for the store actually in use.
            product.receipt = JsonConvert.SerializeObject(new { Store = "GooglePlay", TransactionID = id, Payload = payload });
            // The PurchaseProcessingResult that ProcessPurchase returns is dropped. In Unity IAP,
            // Pending keeps the transaction open until ConfirmPendingPurchase.
            Engine.Post(() => _listener.ProcessPurchase(new PurchaseEventArgs(product)));
        }

        public void ConfirmPendingPurchase(Product product) { StandInStore.Confirm(product); }
    }

    /// <summary>The Apple store's extensions: nothing to restore, no promotion to continue.</summary>
    internal sealed class AppleStore : IAppleConfiguration, IAppleExtensions, IExtensionProvider
    {
        public void SetApplePromotionalPurchaseInterceptorCallback(Action<Product> callback) { }
        public void RestoreTransactions(Action<bool> callback) { Engine.Post(() => callback(true)); }
        public void SetStorePromotionVisibility(Product product, AppleStorePromotionVisibility visible) { }
        public void ContinuePromotionalPurchases() { }
        public T GetExtension<T>() { return (T)(object)this; }
    }

    /// <summary>The stand-in's control, for tests only: the store answers unpaid unless a test
    /// approves the next purchase; the confirmed purchases are recorded.</summary>
    public static class StandInStore
    {
        private static bool _approveNext;
        private static int _transactions;
        private static readonly List<string> ConfirmedList = new List<string>();

        static StandInStore()
        {
            Engine.ResetHook += () => { _approveNext = false; _transactions = 0; ConfirmedList.Clear(); };
        }

        /// <summary>The next InitiatePurchase is paid.</summary>
        public static void ApproveNextPurchase() { _approveNext = true; }

        /// <summary>The transaction ids of the purchases the code confirmed, in order.</summary>
        public static IReadOnlyList<string> Confirmed { get { return ConfirmedList; } }

        internal static bool TakeApproval() { bool approved = _approveNext; _approveNext = false; return approved; }
        internal static int NextTransaction() { return ++_transactions; }
        internal static void Confirm(Product product) { if (product != null) ConfirmedList.Add(product.transactionID); }
    }
}
