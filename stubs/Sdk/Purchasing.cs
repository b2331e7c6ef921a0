// Stand-in for the Unity IAP purchasing API (not its code). The store initialises on the next frame
// with the products the game registered (price "$0.99", available). Every purchase answers unpaid
// on the next frame (OnPurchaseFailed with UserCancelled) - unless a test has set
// UnityPurchasing.StandInAnswersPaid, the one test-only switch: then the purchase answers through
// ProcessPurchase with a receipt. Apple RestoreTransactions answers false.
using System;
using System.Collections.Generic;
using SdkStandIn;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable }

    public enum PurchaseProcessingResult { Complete }

    public enum InitializationFailureReason { }

    public enum PurchaseFailureReason { UserCancelled }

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
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>();
    }

    public interface IAppleExtensions
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IPurchasingModule
    {
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        private StandardPurchasingModule() { }

        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> definitions = new List<ProductDefinition>();

        private ConfigurationBuilder() { }

        /// <summary>
        /// The modules passed in are ignored here, while the real builder uses them to pick the
        /// store it talks to.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();

        /// <summary>
        /// The product type is ignored here, while the real definition keeps it; a repeated id
        /// replaces the earlier definition.
        /// </summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            definitions.RemoveAll(d => d.id == id);
            definitions.Add(new ProductDefinition(id));
            return this;
        }
    }

    public class ProductDefinition
    {
        internal ProductDefinition(string id) { this.id = id; storeSpecificId = id; }

        public string id { get; }
        public string storeSpecificId { get; }
    }

    public class ProductMetadata
    {
        internal ProductMetadata(string price) { localizedPriceString = price; }

        public string localizedPriceString { get; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
            // Every product gets the fixed price string "$0.99" here, while the real metadata
            // holds the localized price the store returns.
            metadata = new ProductMetadata("$0.99");
        }

        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        /// <summary>
        /// Always true here, while the real value is false for a product that the store did not
        /// return.
        /// </summary>
        public bool availableToPurchase => true;

        /// <summary>Null until a paid purchase of this product; then the receipt of the last one.</summary>
        public string receipt { get; internal set; }
    }

    public class ProductCollection
    {
        private readonly List<Product> all;

        internal ProductCollection(List<Product> all) { this.all = all; }

        /// <summary>The product with this id, or null.</summary>
        public Product WithID(string id) => all.Find(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }

        public Product purchasedProduct { get; }
    }

    public static class UnityPurchasing
    {
        /// <summary>
        /// For tests only (false by default). When a test sets it, purchases answer paid through
        /// ProcessPurchase; otherwise every purchase fails as unpaid.
        /// </summary>
        public static bool StandInAnswersPaid;

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var products = new List<Product>();
            foreach (ProductDefinition d in builder.definitions) products.Add(new Product(d));
            var store = new Store(listener, new ProductCollection(products));
            Debug.Log("[Purchasing] Initialize with " + products.Count + " products");
            NextFrame.Run(() => listener.OnInitialized(store, store));
        }

        private sealed class Store : IStoreController, IExtensionProvider, IAppleExtensions
        {
            private readonly IStoreListener listener;

            internal Store(IStoreListener listener, ProductCollection products)
            {
                this.listener = listener;
                this.products = products;
            }

            public ProductCollection products { get; }

            public void InitiatePurchase(Product product)
            {
                if (product == null) return;
                bool paid = StandInAnswersPaid;
                Debug.Log("[Purchasing] InitiatePurchase " + product.definition.id + (paid ? " (answers paid)" : " (answers unpaid)"));
                NextFrame.Run(() =>
                {
                    if (paid)
                    {
                        product.receipt = "{\"productId\":\"" + product.definition.id + "\",\"transactionId\":\"" + Guid.NewGuid().ToString("N") + "\"}";
                        listener.ProcessPurchase(new PurchaseEventArgs(product));
                    }
                    else
                    {
                        listener.OnPurchaseFailed(product, PurchaseFailureReason.UserCancelled);
                    }
                });
            }

            public T GetExtension<T>() => this is T extension ? extension : default;

            public void RestoreTransactions(Action<bool> callback)
            {
                Debug.Log("[Purchasing] RestoreTransactions");
                NextFrame.Run(() => callback?.Invoke(false));
            }
        }
    }
}
