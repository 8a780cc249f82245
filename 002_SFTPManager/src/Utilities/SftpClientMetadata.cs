/*
 * Holds per-client browsing state: the current path, stored through NetworkResource.NormalizePath,
 * plus copy/paste flags and a held view.
 */
using System.Net;
using Xamarin.Forms;

namespace SFTP_Manager.Utilities
{
    public class SftpClientMetadata
    {

        private const string RootPath = "/";
        private string path;

        public bool CanNavigate => Path != null;


        public bool IsCopy { get; set; }

        public bool IsRootPath => path == RootPath;

        public bool PasteButtonState { get; set; }

        public string Path
        {
            get => path;
            // IsRootPath compares this stored, normalized value with "/".
            set => path = NetworkResource.NormalizePath(value);
        }

        public View ViewBuffer { get; set; }
    }
}
