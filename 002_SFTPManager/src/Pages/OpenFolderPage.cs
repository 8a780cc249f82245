using SFTP_Manager.Views;

namespace SFTP_Manager.Pages
{
    /// <summary>
    /// Browses the device's folders only; the folder that is open when Select is tapped is the
    /// one chosen.
    /// </summary>
    public class OpenFolderPage : OpenFilePage
    {
        protected override bool IsFileListed => false;

        public FileSystemItem SelectedItem => FileSystemItem.Folder(Directory);
    }
}
