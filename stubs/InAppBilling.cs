// Stand-in for the store's billing service (Plugin.InAppBilling): it always answers unpaid, with no
// purchases, and a purchase gives null. Only code among the tests may put a paid one in Current.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Plugin.InAppBilling.Abstractions;

[assembly: InternalsVisibleTo("SFTPManager.Tests")]

namespace Plugin.InAppBilling.Abstractions
{
    public enum ItemType
    {
        InAppPurchase
    }

    public class InAppBillingPurchase
    {
        public string ProductId { get; set; }
    }

    public interface IInAppBilling
    {
        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);
        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload);
    }
}

namespace Plugin.InAppBilling
{
    public static class CrossInAppBilling
    {
        public static IInAppBilling Current { get; internal set; } = new UnpaidBilling();

        class UnpaidBilling : IInAppBilling
        {
            public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType) =>
                Task.FromResult(Enumerable.Empty<InAppBillingPurchase>());

            public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload) =>
                Task.FromResult<InAppBillingPurchase>(null);
        }
    }
}
