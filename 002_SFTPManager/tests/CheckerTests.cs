/*
 * Checks LicenseChecker and RatingLimitChecker while an app session supplies the screen that
 * answers their alerts. With unpaid billing, Buy fails, the failure alert leads back to the buy
 * prompt, and Cancel ends with no license. A billing object that reports the product as bought
 * gives the license. The rating prompt appears only once the set number of successful operations
 * is reached; Yes asks for the store page and keeps the rating for later checkers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using SFTP_Manager.Utilities;
using Xunit;

namespace SFTPManager.Tests
{
    public class CheckerTests
    {
        /// <summary>
        /// Reports the product as already bought; buying is not expected here, so PurchaseAsync
        /// throws.
        /// </summary>
        class PaidBilling : IInAppBilling
        {
            public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType) =>
                Task.FromResult<IEnumerable<InAppBillingPurchase>>(new[] { new InAppBillingPurchase { ProductId = "full_functional" } });

            public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload) => throw new InvalidOperationException();
        }

        [Fact]
        public void UnpaidBillingGivesNoLicenseAfterTheDialogsAreAnswered()
        {
            using var app = new AppSession();
            app.Do("buttonCancel");
            var checker = new LicenseChecker("full_functional");

            // Started without waiting, since the task only finishes once every alert below has
            // been answered.
            var license = checker.RequestLicenseAsync();
            Assert.Contains("ALERT SFTP Manager: For access you need the Pro version. Want to buy? [Buy] [Cancel]", app.WaitFor("ALERT"));
            app.Do("Buy");
            Assert.Contains("ALERT : Purchase canceled or failed. [] [OK]", app.WaitFor("ALERT"));
            app.Do("OK");
            app.WaitFor("Want to buy?");
            app.Do("Cancel");

            Assert.False(license.Result);
            Assert.False(checker.IsLicensed);
        }

        [Fact]
        public void PaidBillingGivesTheLicense()
        {
            using var app = new AppSession();
            var unpaid = CrossInAppBilling.Current;
            // CrossInAppBilling.Current is static and shared by all tests, so it is restored in
            // finally; the assembly's attribute runs tests one at a time.
            CrossInAppBilling.Current = new PaidBilling();
            try
            {
                Assert.True(new LicenseChecker("full_functional").RequestLicenseAsync().Result);
            }
            finally
            {
                CrossInAppBilling.Current = unpaid;
            }
        }

        [Fact]
        public void RatingIsAskedAfterTheSetNumberOfOperationsAndYesOpensTheStore()
        {
            using var app = new AppSession();
            app.Do("buttonCancel");
            var checker = new RatingLimitChecker("com.sftp_manager", 2);
            checker.SuccessOperationAsync().Wait();
            // One success is below the limit of 2, so no prompt appears and the result is false.
            Assert.False(checker.RequestRateAsync().Result);
            checker.SuccessOperationAsync().Wait();
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);

            var rating = checker.RequestRateAsync();
            Assert.Contains("ALERT SFTP Manager: Want to rate the app? [Yes] [No]", app.WaitFor("ALERT"));
            app.Do("Yes");

            Console.SetOut(console);
            Assert.True(rating.Result);
            Assert.Contains("Store review page asked for: com.sftp_manager", output.ToString());
            Assert.True(new RatingLimitChecker("com.sftp_manager", 2).IsRated);
        }
    }
}
