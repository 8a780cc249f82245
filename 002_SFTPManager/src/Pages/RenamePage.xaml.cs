/*
 * Shows a rename prompt whose answer a caller awaits through ShowAsync. Pressing OK, completing
 * the entry or pressing Cancel runs an OnMainThreadAsync step on the UI thread that disables the
 * page and, except for Cancel, stores the trimmed entry text in NewName. Each handler then
 * completes the shared task completion source.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SFTP_Manager.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RenamePage : ContentPage
	{
        /// <summary>
        /// Completed once by whichever handler runs first; a later tap, queued before the page
        /// was disabled, leaves it as it is.
        /// </summary>
        TaskCompletionSource<ButtonType> taskCompletionSource = new TaskCompletionSource<ButtonType>();

        public RenamePage()
        {
            InitializeComponent();
        }

        public string NewName { get; set; }

        public async Task<ButtonType> ShowAsync()
        {
            // Every call awaits the same task, so one page instance yields only one answer.
            return await taskCompletionSource.Task.ConfigureAwait(false);
        }


        async Task OnMainThreadAsync(Action action)
        {
            // Lets callers off the UI thread await the action, with its exception rethrown through
            // the awaited task.
            var result = new TaskCompletionSource<bool>();
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    action?.Invoke();
                    result.SetResult(true);
                }
                catch (Exception e)
                {
                    result.SetException(e);
                }
            });

            await result.Task.ConfigureAwait(false);
        }



        async void entryNewName_Complete(object sender, EventArgs e)
        {
            await OnMainThreadAsync(() =>
            {
                this.IsEnabled = false;
                // Null entry text becomes empty, and surrounding spaces go, so "  a.txt " becomes
                // "a.txt".
                this.NewName = (this.entryNewName.Text ?? string.Empty).Trim();
            }).ConfigureAwait(false);

            // NewName is set before this, so the awaiting caller can read it.
            taskCompletionSource.TrySetResult(ButtonType.Ok);
        }


        async void buttonCancel_Clicked(object sender, EventArgs e)
        {
            await OnMainThreadAsync(() =>
            {
                // NewName is left unchanged on Cancel.
                this.IsEnabled = false;
           }).ConfigureAwait(false);

            taskCompletionSource.TrySetResult(ButtonType.Cancel);
        }

        async void buttonOk_Clicked(object sender, EventArgs e)
        {
            await OnMainThreadAsync(() =>
            {
                this.IsEnabled = false;
                this.NewName = (this.entryNewName.Text ?? string.Empty).Trim();
            }).ConfigureAwait(false);

            taskCompletionSource.TrySetResult(ButtonType.Ok);
        }

        public enum ButtonType
        {
            Cancel,
            Ok
        }
    }
}
