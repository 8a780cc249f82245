/*
 * Setting Directory refills the list with the folders of that device directory and then, unless a
 * subclass turns them off, its files, each group sorted ordinally. Tapping changes Directory or
 * toggles SelectedItems. Cancel and Select only raise events, leaving the caller to read
 * SelectedItems and close the page.
 */
using SFTP_Manager.Views;
using System;
using System.IO;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SFTP_Manager.Pages
{
    /// <summary>
    /// Browses the device's folders: a tap on a folder opens it, a tap on a file chooses it or
    /// lets it go; Back goes up.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OpenFilePage : ContentPage
    {
        /// <summary>
        /// Backing field for Directory, whose setter also updates the label and the list.
        /// </summary>
        string directory;

        public OpenFilePage()
        {
            InitializeComponent();

            fileSystemView.ItemSelected += fileSystemView_ItemSelected;
        }

        public event EventHandler CancelClick;
        public event EventHandler SelectClick;

        public FileSystemItems SelectedItems => fileSystemView.SelectedItems;

        public string Directory
        {
            get => directory;
            set
            {
                directory = value;
                labelDirectory.Text = value;
                fileSystemView.Items.Clear();
                // Folders are added before files. The ordinal sort puts uppercase names before
                // lowercase ones, so "B" comes before "a".
                foreach (var path in System.IO.Directory.EnumerateDirectories(value).OrderBy(p => p, StringComparer.Ordinal))
                    fileSystemView.Items.Add(FileSystemItem.Folder(path));
                // IsFileListed is virtual so that a subclass can list folders only.
                if (IsFileListed)
                    foreach (var path in System.IO.Directory.EnumerateFiles(value).OrderBy(p => p, StringComparer.Ordinal))
                        fileSystemView.Items.Add(FileSystemItem.File(path, (ulong)new FileInfo(path).Length));
            }
        }

        protected virtual bool IsFileListed => true;

        void fileSystemView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = (FileSystemItem)e.SelectedItem;
            // A folder tap navigates into it. A file tap removes the item if it was selected and
            // adds it otherwise, so a second tap deselects it.
            if (item.Type == FileSystemItem.ItemType.Folder)
                Directory = item.FullName;
            else if (!SelectedItems.Remove(item))
                SelectedItems.Add(item);
        }

        void buttonBack_Clicked(object sender, EventArgs e)
        {
            // GetDirectoryName returns null at a root, so Back stays in place there.
            Directory = Path.GetDirectoryName(Directory) ?? Directory;
        }

        void buttonCancel_Clicked(object sender, EventArgs e)
        {
            CancelClick?.Invoke(this, EventArgs.Empty);
        }

        void buttonSelect_Clicked(object sender, EventArgs e)
        {
            SelectClick?.Invoke(this, EventArgs.Empty);
        }
    }
}
