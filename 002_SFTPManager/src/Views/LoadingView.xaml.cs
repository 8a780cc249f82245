/*
 * Loading overlay whose properties pass straight through to its XAML labels and cancel button;
 * pressing cancel disables the button and raises CancelButtonClick so a host can stop its work.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SFTP_Manager.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingView : ContentView
    {
        public LoadingView()
        {
            // InitializeComponent must run first, because it creates buttonCancel and the labels
            // that the handler below and every property use.
            InitializeComponent();

            buttonCancel.Clicked += (s, e) => {

                // Disabling the button before raising the event keeps repeated presses from
                // raising it twice; a host must set IsCancelButtonEnable back to true to reuse the
                // button.
                buttonCancel.IsEnabled = false;
                // The null-conditional call skips raising the event when no handler is attached.
                CancelButtonClick?.Invoke(this, new EventArgs());
            };

        }

        public event EventHandler CancelButtonClick;

        public bool IsProcessingTextVisible
        {
            get => labelProcessing.IsVisible;
            set => labelProcessing.IsVisible = value;
        }

        public bool IsProcessingExtraTextVisible
        {
            get => labelProcessingExtra.IsVisible;
            set => labelProcessingExtra.IsVisible = value;
        }

        public bool IsProgressTextVisible
        {
            get => labelProgress.IsVisible;
            set => labelProgress.IsVisible = value;
        }

        public bool IsCancelButtonVisible
        {
            get => buttonCancel.IsVisible;
            set => buttonCancel.IsVisible = value;
        }

        public bool IsCancelButtonEnable
        {
            get => buttonCancel.IsEnabled;
            set => buttonCancel.IsEnabled = value;
        }

        public string ProcessingText
        {
            get => labelProcessing.Text;
            set => labelProcessing.Text = value;
        }

        public string ProcessingExtraText
        {
            get => labelProcessingExtra.Text;
            set => labelProcessingExtra.Text = value;
        }

        public string ProgressText
        {
            get => labelProgress.Text;
            set => labelProgress.Text = value;
        }
    }
}
