/*
 * A dialog that asks for a folder name. When OK is tapped, the entry's text, trimmed and with null
 * read as empty, becomes FolderName.
 */
using Xamarin.Forms.Xaml;

namespace SFTP_Manager.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateFolderPage : DialogPage
    {
        public CreateFolderPage()
        {
            InitializeComponent();
        }

        public string FolderName { get; set; }

        protected override void OnOk()
        {
            this.FolderName = (this.entryFolderName.Text ?? string.Empty).Trim();
        }
    }
}
