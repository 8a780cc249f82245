/*
 * A login dialog prefilled from the user name and password kept in the app properties. OK trims
 * the user name, writes both values back to the properties and starts saving them, while Cancel
 * leaves Credential as loaded.
 */
using System.Net;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SFTP_Manager.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : DialogPage
    {
        public LoginPage()
        {
            InitializeComponent();

            Credential = LoadCredential();
            entryUserName.Text = Credential.UserName;
            entryPassword.Text = Credential.Password;
        }

        /// <summary>
        /// Builds a new anonymous credential with an empty password on every access.
        /// </summary>
        public static NetworkCredential AnonymousCredential => new NetworkCredential("anonymous", string.Empty);

        /// <summary>
        /// The stored credential; Cancel leaves it as it was loaded.
        /// </summary>
        public NetworkCredential Credential { get; private set; }

        /// <summary>
        /// The credential stored in the app properties, or an empty one.
        /// </summary>
        public static NetworkCredential LoadCredential()
        {
            // Either key may be missing, and each one falls back to an empty string on its own.
            var properties = Application.Current.Properties;
            return new NetworkCredential(
                properties.ContainsKey("UserName") ? properties["UserName"].ToString() : string.Empty,
                properties.ContainsKey("Password") ? properties["Password"].ToString() : string.Empty);
        }

        protected override void OnOk()
        {
            // Only the user name is trimmed; the password is kept exactly as typed, with null read
            // as empty.
            Credential = new NetworkCredential((entryUserName.Text ?? string.Empty).Trim(), entryPassword.Text ?? string.Empty);
            Application.Current.Properties["UserName"] = Credential.UserName;
            Application.Current.Properties["Password"] = Credential.Password;
            // The save is started without being awaited, so OnOk returns before it completes.
            Application.Current.SavePropertiesAsync();
        }
    }
}
