// Stand-in for the store's review page (Plugin.StoreReview): it prints that the page was asked for.
namespace Plugin.StoreReview
{
    public class CrossStoreReview
    {
        public static CrossStoreReview Current { get; } = new CrossStoreReview();

        public void OpenStoreReviewPage(string appId) =>
            System.Console.WriteLine("Store review page asked for: " + appId);
    }
}
