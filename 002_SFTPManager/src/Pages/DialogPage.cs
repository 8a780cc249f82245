using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SFTP_Manager.Pages
{
    /// <summary>
    /// A page that waits for its Cancel or OK button, in the manner of RenamePage: the page is
    /// disabled before the result is set, so only the first tap counts.
    /// </summary>
    public class DialogPage : ContentPage
    {
        TaskCompletionSource<ButtonType> taskCompletionSource = new TaskCompletionSource<ButtonType>();

        public async Task<ButtonType> ShowAsync()
        {
            var result = await taskCompletionSource.Task.ConfigureAwait(false);
            return result;
        }

        /// <summary>
        /// Takes the page's input when OK is tapped.
        /// </summary>
        protected virtual void OnOk()
        {
        }

        protected void buttonCancel_Clicked(object sender, EventArgs e)
        {
            this.IsEnabled = false;
            taskCompletionSource.TrySetResult(ButtonType.Cancel);
        }

        protected void buttonOk_Clicked(object sender, EventArgs e)
        {
            this.IsEnabled = false;
            OnOk();
            taskCompletionSource.TrySetResult(ButtonType.Ok);
        }

        public enum ButtonType
        {
            Cancel,
            Ok
        }
    }
}
