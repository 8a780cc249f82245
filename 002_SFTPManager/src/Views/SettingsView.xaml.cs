/*
 * Settings panel that loads the hidden-file switch from Application.Current.Properties and saves
 * both switches there when toggled; the anonymous-login switch instead takes its start value from
 * a new Settings object.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SFTP_Manager.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsView : ContentView
    {
        public SettingsView()
        {
            InitializeComponent();

            if(Application.Current.Properties.ContainsKey("IsShowHiddenFiles"))
            {
                // The stored value goes through ToString and bool.Parse, so stored text that is
                // not "True" or "False" throws a FormatException here.
                switchIsShowHiddenFile.IsToggled = bool.Parse(Application.Current.Properties["IsShowHiddenFiles"].ToString());
            }
            else
                switchIsShowHiddenFile.IsToggled = false;
            switchAnnonymousLogin.IsToggled = new Settings().AnnonymousLogin;
        }

        /// <summary>
        /// Yields false when the key is missing, so hidden files stay off by default.
        /// </summary>
        public bool IsShowHiddenFiles => Application.Current.Properties.ContainsKey("IsShowHiddenFiles") && bool.Parse(Application.Current.Properties["IsShowHiddenFiles"].ToString());

        private async void SwitchIsShowHiddenFile_Toggled(object sender, ToggledEventArgs e)
        {
            Application.Current.Properties["IsShowHiddenFiles"] = e.Value;
            await Application.Current.SavePropertiesAsync().ConfigureAwait(false);

        }

        private async void SwitchAnnonymousLogin_Toggled(object sender, ToggledEventArgs e)
        {
            Application.Current.Properties["AnnonymousLogin"] = e.Value;
            await Application.Current.SavePropertiesAsync().ConfigureAwait(false);
        }
    }
}
