using Xamarin.Forms;

namespace SFTP_Manager
{
    /// <summary>
    /// Settings kept in the app properties, as the Settings view stores them.
    /// </summary>
    internal class Settings
    {
        public bool AnnonymousLogin => Application.Current.Properties.ContainsKey("AnnonymousLogin") && bool.Parse(Application.Current.Properties["AnnonymousLogin"].ToString());
    }
}
