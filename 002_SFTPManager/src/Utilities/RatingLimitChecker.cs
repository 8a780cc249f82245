/*
 * Counts successful operations in persisted application properties. Once the count reaches a
 * configured threshold, it asks the user once to rate the app and opens the store review page for
 * the package if they agree. SuccessOperationAsync advances and saves the counter, and
 * RequestRateAsync compares it to the threshold. The persisted IsRated flag stops later prompts.
 */
using Plugin.StoreReview;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SFTP_Manager.Utilities
{
    public class RatingLimitChecker
    {
        public RatingLimitChecker(string packageName, uint numberOperationsCausingEvaluation)
        {
            PackageName = packageName;
            NumberOperationsCausingEvaluation = numberOperationsCausingEvaluation;

            // Both values are restored from saved properties through their string form, so they
            // survive restarts; missing keys leave false and 0.
            if (Application.Current.Properties.ContainsKey("IsRated"))
            {
                IsRated = bool.Parse(Application.Current.Properties["IsRated"].ToString());
            }

            if (Application.Current.Properties.ContainsKey("NumberSuccessOperations"))
            {
                NumberSuccessOperations = uint.Parse(Application.Current.Properties["NumberSuccessOperations"].ToString());
            }
        }

        public string PackageName { get; }
        public bool IsRated { get; private set; }
        public uint NumberSuccessOperations { get; private set; }
        public uint NumberOperationsCausingEvaluation { get; }
        /// <summary>
        /// SuccessOperationAsync never raises the count past the threshold, so for the counts it
        /// produces this stays between 0 and the threshold. For example, threshold 10 with 7
        /// successes gives 3.
        /// </summary>
        public uint NumberRemainingOperations => NumberOperationsCausingEvaluation - NumberSuccessOperations;

        public async Task SuccessOperationAsync()
        {
            if (NumberSuccessOperations < NumberOperationsCausingEvaluation)
            {
                Application.Current.Properties["NumberSuccessOperations"] = ++NumberSuccessOperations;
                await Application.Current.SavePropertiesAsync().ConfigureAwait(false);
            }
        }

        public async Task<bool> RequestRateAsync()
        {
            if (IsRated) return true;

            if (NumberSuccessOperations == NumberOperationsCausingEvaluation)
            {
                // The flag is saved before the dialog, so the prompt appears at most once. With
                // threshold 3, the call after the third success shows it, and every later call
                // returns true at once, even if the user answered No. With threshold 0 the first
                // call prompts.
                Application.Current.Properties["IsRated"] = IsRated = true;
                await Application.Current.SavePropertiesAsync().ConfigureAwait(false);

                bool isOpenStore = await ViewRatingDialogAsync().ConfigureAwait(false);
                if (isOpenStore)
                {
                    CrossStoreReview.Current.OpenStoreReviewPage(PackageName);
                    return true;
                }
            }

            return false;
        }

        private async Task<bool> ViewRatingDialogAsync()
        {
            var task = new TaskCompletionSource<bool>();
            // The async lambda makes OnMainThreadAsync return early, so the answer is awaited
            // through this separate completion source.
            await OnMainThreadAsync(async () =>
            {
                var isView = await Application.Current.MainPage.DisplayAlert("SFTP Manager", "Want to rate the app?", "Yes", "No").ConfigureAwait(false);
                task.SetResult(isView);
            }).ConfigureAwait(false);
            return await task.Task.ConfigureAwait(false);
        }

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
    }
}
