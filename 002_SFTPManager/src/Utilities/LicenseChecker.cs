/*
 * Works out whether the Pro in-app product is owned and, if it is not, offers to buy it through
 * the in-app billing plugin. The constructor seeds IsLicensed from a saved application property.
 * RequestLicenseAsync then queries existing purchases, starts a purchase when the product is
 * absent, and stores the outcome in IsLicensed. Alerts go through helpers that marshal onto the
 * main thread, because every await uses ConfigureAwait(false) and may resume on a pool thread.
 */
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SFTP_Manager.Utilities
{
    internal class LicenseChecker
    {
        public LicenseChecker(string productId)
        {
            ProductId = productId;
            IsShowDialog = true;

            // A missing key leaves IsLicensed false; the stored value is read through its string
            // form and parsed.
            if (Application.Current.Properties.ContainsKey("IsLicensed"))
            {
                IsLicensed = bool.Parse(Application.Current.Properties["IsLicensed"].ToString());
            }
        }

        public string ProductId { get; private set; }
        public bool IsLicensed { get; private set; }
        public bool IsShowDialog { get; set; }

        public async Task<bool> RequestLicenseAsync()
        {
            var inAppBill = CrossInAppBilling.Current;
            var purchaseList = await inAppBill.GetPurchasesAsync(ItemType.InAppPurchase).ConfigureAwait(false);

            // A null list means the store could not be queried. The message helper always resolves
            // to true once the alert is dismissed, so this branch calls RequestLicenseAsync again
            // after each alert.
            if (purchaseList is null)
            {
                bool isShowDialogAgain = await ViewMessageDialogAsync("Unable to check license. Add purchase permission.\nGoTo: Settings -> Google -> In-app purchases").ConfigureAwait(false);
                if (isShowDialogAgain)
                    return await RequestLicenseAsync().ConfigureAwait(false);

                return IsLicensed = false;
            }
            else if (purchaseList.Any(p => p.ProductId == ProductId))
            {
                return IsLicensed = true;
            }
            else
            {
                var inAppBillingPurchase = await inAppBill.PurchaseAsync(ProductId, ItemType.InAppPurchase, string.Empty).ConfigureAwait(false);

                // A null result counts as a canceled or failed purchase. Cancel in the buy prompt
                // returns false without the failure alert. Otherwise the failure alert is shown
                // and, since it resolves to true, the whole check is retried. With IsShowDialog
                // false the prompt is skipped and counts as Buy.
                if (inAppBillingPurchase is null)
                {
                    bool isViewDialog = await ViewPurchaseDialogAsync().ConfigureAwait(false);
                    if (isViewDialog is true)
                    {
                        bool isShowDialogAgain = await ViewMessageDialogAsync("Purchase canceled or failed.").ConfigureAwait(false);
                        if (isShowDialogAgain)
                            return await RequestLicenseAsync().ConfigureAwait(false);
                    }

                    return IsLicensed = false;
                }
                else
                {
                    await ViewMessageDialogAsync("Thank you for purchasing the app.\nAdditional features have been unlocked.").ConfigureAwait(false);
                    return (IsLicensed = true); // purchase succeeded
                }
            }
        }

        /// <summary>
        /// Queues the action on the UI thread and completes when it returns or throws. An async
        /// lambda passed as an Action returns at its first await, so the dialog helpers wait on
        /// their own TaskCompletionSource for the alert's result.
        /// </summary>
        private async Task OnMainThreadAsync(Action action)
        {
            var task = new TaskCompletionSource<bool>();

            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    action?.Invoke();
                    task.SetResult(true);
                }
                catch (Exception e)
                {
                    task.SetException(e);
                }
            });

            await task.Task.ConfigureAwait(false);
        }

        private async Task<bool> ViewMessageDialogAsync(string message)
        {
            var task = new TaskCompletionSource<bool>();
            await OnMainThreadAsync(async () =>
            {
                await Application.Current.MainPage.DisplayAlert(string.Empty, message, "OK").ConfigureAwait(false);
                task.SetResult(true);
            }).ConfigureAwait(false);
            return await task.Task.ConfigureAwait(false);
        }

        private async Task<bool> ViewPurchaseDialogAsync()
        {
            if (IsShowDialog is false) return true;

            var task = new TaskCompletionSource<bool>();
            await OnMainThreadAsync(async () =>
            {
                var isBuy = await Application.Current.MainPage.DisplayAlert("SFTP Manager", "For access you need the Pro version. Want to buy?", "Buy", "Cancel").ConfigureAwait(false);
                task.SetResult(isBuy);
            }).ConfigureAwait(false);
            return await task.Task.ConfigureAwait(false);
        }
    }
}
