/*
 * Shows one text: Message reads and writes labelMessage's Text directly and keeps no value of its
 * own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SFTP_Manager.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessageView : ContentView
    {
        public MessageView()
        {
            InitializeComponent();
        }

        public string Message
        {
            get => labelMessage.Text;
            set => labelMessage.Text = value;
        }
    }
}
