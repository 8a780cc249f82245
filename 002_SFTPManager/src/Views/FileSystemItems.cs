/*
 * Observable list of FileSystemItem, so bound lists follow adds and removes.
 */
using System.Collections.ObjectModel;

namespace SFTP_Manager.Views
{
    public class FileSystemItems : ObservableCollection<FileSystemItem>
    {
    }
}
