// Stand-in for Plugin.InAppBilling (the phone's app store billing). It answers unpaid: nothing has
// been bought and a purchase always fails. Only a test may put purchases in TestPurchases.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.InAppBilling.Abstractions;

namespace Plugin.InAppBilling.Abstractions
{
    public interface IInAppBilling
    {
        Task<bool> ConnectAsync();

        Task DisconnectAsync();

        Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds);

        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);

        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload);
    }

    public class InAppBillingPurchase
    {
        public string Id { get; set; }
        public string ProductId { get; set; }
        public DateTime TransactionDateUtc { get; set; }
        public bool AutoRenewing { get; set; }
        public string PurchaseToken { get; set; }
        public PurchaseState State { get; set; }
        public ConsumptionState ConsumptionState { get; set; }
        public string Payload { get; set; }
    }

    public class InAppBillingProduct
    {
        public string ProductId { get; set; }
        // The price as the store shows it, e.g. "$4.99".
        public string LocalizedPrice { get; set; }
    }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(string message) : base(message)
        {
        }
    }

    public enum ItemType
    {
        /// <summary>
        /// The plugin also has InAppPurchase; this stub offers only Subscription.
        /// </summary>
        Subscription,
    }

    public enum PurchaseState
    {
        Purchased,
        Canceled,
        Failed,
    }

    public enum ConsumptionState
    {
        NoYetConsumed,
        Consumed,
    }
}

namespace Plugin.InAppBilling
{
    public static class CrossInAppBilling
    {
        public static IInAppBilling Current { get; } = new UnpaidBilling();

        // Test-only: the purchases the store reports as made. Empty unless a test adds some.
        public static readonly List<InAppBillingPurchase> TestPurchases = new List<InAppBillingPurchase>();

        // The store's price list, by product id; the prices are the app's own subscription labels.
        public static readonly Dictionary<string, string> StorePrices = new Dictionary<string, string>
        {
            ["evsarix1"] = "$4.99",
            ["evsarix2"] = "$49.99",
            ["evsarix3"] = "$5.99",
            ["evsarix4"] = "$59.99",
        };
    }

    internal class UnpaidBilling : IInAppBilling
    {
        public Task<bool> ConnectAsync()
        {
            Console.Error.WriteLine("[InAppBilling] connect");
            // Always reports a connection without contacting any store, unlike the plugin, which
            // can report false when billing cannot be reached.
            return Task.FromResult(true);
        }

        public Task DisconnectAsync()
        {
            Console.Error.WriteLine("[InAppBilling] disconnect");
            return Task.CompletedTask;
        }

        // One product for each id asked; an id the price list does not know has no price.
        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
        {
            Console.Error.WriteLine($"[InAppBilling] product info ({itemType}): {string.Join(", ", productIds)}");
            IEnumerable<InAppBillingProduct> products = productIds.Select(id => new InAppBillingProduct
            {
                ProductId = id,
                LocalizedPrice = CrossInAppBilling.StorePrices.TryGetValue(id, out var price) ? price : null
            }).ToList();
            return Task.FromResult(products);
        }

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
        {
            IEnumerable<InAppBillingPurchase> purchases;
            lock (CrossInAppBilling.TestPurchases)
            {
                // Copied under the lock so that a test adding purchases meanwhile does not change
                // the returned sequence; the plugin asks the store instead.
                purchases = CrossInAppBilling.TestPurchases.ToList();
            }
            Console.Error.WriteLine($"[InAppBilling] purchases ({itemType}): {purchases.Count()}");
            return Task.FromResult(purchases);
        }

        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload)
        {
            Console.Error.WriteLine($"[InAppBilling] purchase of {productId} ({itemType}) refused: the store is not available");
            return Task.FromException<InAppBillingPurchase>(new InAppBillingPurchaseException("The store is not available: nothing can be bought on this device."));
        }
    }
}
