/*
 * Holds one listing entry: a full path, the name NetworkResource.GetName takes from it, a kind,
 * and a size that only File sets, so folders keep null. The private setters leave these values to
 * the two factory methods. IsSelected raises PropertyChanged on every set, which FileSystemView
 * uses to mark rows, and FileSystemView copies ContextMenuItems into each row's context actions.
 */
using System.Collections.Generic;
using System.Net;
using Xamarin.Forms;

namespace SFTP_Manager.Views
{
    /// <summary>
    /// A file or folder, on the server or on the device, as a row of the FileSystemView.
    /// </summary>
    public class FileSystemItem : BindableObject
    {
        private bool isSelected;

        public enum ItemType
        {
            File,
            Folder
        }

        public string FullName { get; private set; }
        public string Name => NetworkResource.GetName(FullName);
        public ItemType Type { get; private set; }
        public ulong? Size { get; private set; }
        public IList<MenuItem> ContextMenuItems { get; } = new List<MenuItem>();

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                isSelected = value;
                OnPropertyChanged();
            }
        }

        public static FileSystemItem Folder(string path) => new FileSystemItem { FullName = path, Type = ItemType.Folder };

        public static FileSystemItem File(string path, ulong size) => new FileSystemItem { FullName = path, Type = ItemType.File, Size = size };
    }
}
