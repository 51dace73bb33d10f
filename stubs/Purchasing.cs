// Stand-in for Unity In-App Purchasing (namespace UnityEngine.Purchasing), holding only the members
// IAPManager calls. There is no store here: Initialize answers OnInitialized at once with one
// available product per product added, its metadata empty (nothing prices it). InitiatePurchase is
// answered OnPurchaseFailed(product, PaymentDeclined) unless a test's own code has set
// UnityPurchasing.testStorePays; then the product gets a receipt and goes to ProcessPurchase.
// Apple's RestoreTransactions answers false: nothing was restored.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable
    }

    public enum PurchaseProcessingResult
    {
        Complete
    }

    public enum PurchaseFailureReason
    {
        ExistingPurchasePending,
        ProductUnavailable,
        SignatureInvalid,
        UserCancelled,
        PaymentDeclined,
        DuplicateTransaction,
        Unknown
    }

    // The stand-in never fails to initialize, so no reason is ever given.
    public enum InitializationFailureReason
    {
    }

    public class ProductDefinition
    {
        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }

        internal ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            storeSpecificId = id;
            this.type = type;
        }
    }

    public class ProductMetadata
    {
        public string localizedTitle { get; private set; } = "";
        public string localizedDescription { get; private set; } = "";
        public string localizedPriceString { get; private set; } = "";
    }

    public class Product
    {
        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        public bool availableToPurchase { get; private set; }
        public bool hasReceipt { get; internal set; }

        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
            metadata = new ProductMetadata();
            // Every product is marked available here. In Unity IAP a product is available only
            // when the store has returned it.
            availableToPurchase = true;
        }
    }

    public class ProductCollection
    {
        public Product[] all { get; private set; }

        internal ProductCollection(Product[] products)
        {
            all = products;
        }

        public Product WithID(string id)
        {
            foreach (Product product in all)
            {
                if (product.definition.id == id)
                {
                    return product;
                }
            }
            return null;
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }

        internal PurchaseEventArgs(Product product)
        {
            purchasedProduct = product;
        }
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IStoreExtension
    {
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IPurchasingModule
    {
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance()
        {
            return new StandardPurchasingModule();
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            // The modules passed in are ignored here, while Unity IAP builds its configuration
            // from them. Products come only from AddProduct.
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
        // Test hook, set only by a test's own code: when true the store pays for purchases.
        public static bool testStorePays;

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            Product[] products = new Product[builder.products.Count];
            for (int i = 0; i < products.Length; i++)
            {
                products[i] = new Product(builder.products[i]);
            }
            Store store = new Store(listener, new ProductCollection(products));
            listener.OnInitialized(store, store);
        }

        class Store : IStoreController, IExtensionProvider, IAppleExtensions
        {
            readonly IStoreListener listener;

            public ProductCollection products { get; private set; }

            public Store(IStoreListener listener, ProductCollection products)
            {
                this.listener = listener;
                this.products = products;
            }

            public void InitiatePurchase(Product product)
            {
                if (!testStorePays)
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                product.hasReceipt = true;
                listener.ProcessPurchase(new PurchaseEventArgs(product));
            }

            public T GetExtension<T>() where T : IStoreExtension
            {
                return this is T extension ? extension : default(T);
            }

            public void RestoreTransactions(Action<bool> callback)
            {
                callback(false);
            }
        }
    }
}
