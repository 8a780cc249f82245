/*
 * A dialog that asks for a permission value. When OK is tapped, the entry's text, trimmed and with
 * null read as empty, is kept in Permission for the caller.
 */
using Xamarin.Forms.Xaml;

namespace SFTP_Manager.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PermissionPage : DialogPage
    {
        public PermissionPage()
        {
            InitializeComponent();
        }

        public string Permission { get; set; }

        protected override void OnOk()
        {
            this.Permission = (this.entryPermission.Text ?? string.Empty).Trim();
        }
    }
}
