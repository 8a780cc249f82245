/*
 * Hosts a FileSystemView and exposes it so outside code can fill and drive the list.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SFTP_Manager.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SftpView : ContentView
    {
        public SftpView()
        {
            InitializeComponent();
        }

        public FileSystemView FileSystemView => fileSystemView;
    }
}
