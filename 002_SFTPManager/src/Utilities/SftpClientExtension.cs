/*
 * Extends SftpClient with recursive copy, delete, download, move, rename and upload operations for
 * remote files and folders. Copy and download first stat the source and build a NetworkResource
 * tree with ListItemsAsync, then walk that tree, so the whole source is listed before anything is
 * written. Delete walks the server directly, depth first, and folder upload walks the local file
 * system. ProcessingExtraText is set here only through OnMainThreadAsync. The token is checked
 * between entries, so cancellation stops at item boundaries and leaves finished work in place.
 */
using Renci.SshNet;
using Renci.SshNet.Sftp;
using SFTP_Manager.Views;
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SFTP_Manager.Utilities
{
    public static class SftpClientExtension
    {
        /// <summary>
        /// 256 MiB (268,435,456 bytes): larger files are buffered in a temporary file while
        /// copying, smaller ones in memory.
        /// </summary>
        private const int MaxMemorySize = 256 * 1024 * 1024;

        /// <summary>
        /// Runs the action on the UI thread and completes once it returns, or faults with its
        /// exception; in this file it only gets synchronous lambdas.
        /// </summary>
        private static async Task OnMainThreadAsync(Action action)
        {
            var task = new TaskCompletionSource<bool>();

            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    action?.Invoke();
                    task.SetResult(true);
                }
                catch (Exception e)
                {
                    task.SetException(e);
                }
            });

            await task.Task.ConfigureAwait(false);
        }

        private static Stream OpenTempFile(string name)
        {
            // Creates the Temp subfolder of the system temp path if it is absent. The file is
            // named after the item, and OpenOrCreate reuses any existing file of that name.
            Directory.CreateDirectory(Path.GetTempPath() + "/Temp");
            return File.Open(Path.GetTempPath() + "/Temp/" + name, FileMode.OpenOrCreate, FileAccess.ReadWrite);
        }

        /// <summary>
        /// Deletes the whole Temp subfolder recursively, including any other files in it.
        /// </summary>
        private static void CloseTempFile() => Directory.Delete(Path.GetTempPath() + "/Temp", true);

        /// <summary>
        /// Joins folderPath and name, and rejects names that resolve outside folderPath or to
        /// folderPath itself. With folderPath /data/dl, the name ../x resolves to /data/x, which
        /// does not start with /data/dl/. The name . resolves to /data/dl, which is no longer than
        /// the base. Both throw IOException. The prefix test is ordinal, so it is case-sensitive,
        /// and the unresolved joined path is returned.
        /// </summary>
        private static string GetLocalItemPath(string folderPath, string name)
        {
            string localPath = folderPath + "/" + name;
            string basePath = Path.GetFullPath(folderPath + "/");
            string fullPath = Path.GetFullPath(localPath);

            if (fullPath.Length <= basePath.Length || !fullPath.StartsWith(basePath, StringComparison.Ordinal))
                throw new IOException("Invalid item name: " + name);

            return localPath;
        }

        //  ListItemsAsync--------------------------------------

        private static async Task ListItemsAsync(this SftpClient client, NetworkResource item, string path, CancellationToken token)
        {
            // Fills item.Resources depth first; a File item is left untouched. Files carry the
            // listed length and folders are listed recursively. The . and .. entries are skipped
            // so the walk does not loop back onto the current or parent directory.
            if (item.Type == NetworkResource.ResourceType.Folder)
            {
                var sftpFileList = await client.ListDirectoryAsync(path).ConfigureAwait(false);

                foreach (var sftpFile in sftpFileList)
                {
                    token.ThrowIfCancellationRequested();

                    if (sftpFile.Name == "." || sftpFile.Name == "..") continue;

                    NetworkResource resource = null;

                    if (!sftpFile.IsDirectory)
                    {
                        resource = NetworkResource.File(sftpFile.FullName, sftpFile.Length);
                        item.Resources.Add(resource);
                    }
                    else if (sftpFile.IsDirectory)
                    {
                        resource = NetworkResource.Folder(sftpFile.FullName);
                        item.Resources.Add(resource);
                        await client.ListItemsAsync(resource, sftpFile.FullName, token).ConfigureAwait(false);
                    }
                }
            }
        }

        //  CopyAsync-------------------------------------------

        private static async Task CopyItemAsync(this SftpClient client, NetworkResource item, string filePath, CancellationToken token)
        {
            // Files over the limit use the temp-file buffer. The finally removes the whole Temp
            // folder even when the copy throws or is canceled.
            if (item.Size > MaxMemorySize)
            {
                Stream s = OpenTempFile(item.Name);

                try
                {
                    await client.CopyFileAsync(item.Path, filePath, s, token).ConfigureAwait(false);

                }
                finally
                {
                    CloseTempFile();
                }
            }
            else
            {
                await client.CopyFileAsync(item.Path, filePath, new MemoryStream(), token).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Copies a tree built by ListItemsAsync, and a file goes into destDirPath under its own
        /// name. For a folder, the target comes from ReplacePathSegment applied to the item's path,
        /// the original sourcePath, and destDirPath joined with the source's name. Subfolders
        /// recurse with the same sourcePath and destDirPath, so every level is mapped from the
        /// original root, and each folder exists before its children are copied.
        /// </summary>
        private static async Task CopyAsync(this SftpClient client, NetworkResource item, string sourcePath, string destDirPath, CancellationToken token)
        {
            if (item.Type == NetworkResource.ResourceType.File)
            {
                await CopyItemAsync(client, item, NetworkResource.GetFullPath(destDirPath, item.Name), token).ConfigureAwait(false);
            }
            else
            {
                string folderPath = NetworkResource.ReplacePathSegment(item.Path, sourcePath, NetworkResource.GetFullPath(destDirPath, NetworkResource.GetName(sourcePath)));

                // An existing destination folder is reused, so copying onto an earlier copy merges
                // into it.
                if (await client.ExistsAsync(folderPath).ConfigureAwait(false) is false)
                {
                    await client.CreateDirectoryAsync(folderPath).ConfigureAwait(false);
                }

                foreach (var ftpItem in item.Resources)
                {
                    token.ThrowIfCancellationRequested();

                    if (ftpItem.Type == NetworkResource.ResourceType.File)
                    {
                        string filePath = NetworkResource.ReplacePathSegment(ftpItem.Path, sourcePath, NetworkResource.GetFullPath(destDirPath, NetworkResource.GetName(sourcePath)));
                        await CopyItemAsync(client, ftpItem, filePath, token).ConfigureAwait(false);
                    }
                    else
                    {
                        await client.CopyAsync(ftpItem, sourcePath, destDirPath, token).ConfigureAwait(false);
                    }
                }
            }
        }

        /// <summary>
        /// Stats the source, wraps it as a root File or Folder resource with a normalized path,
        /// lists its contents fully, then copies. Listing uses the server's FullName rather than
        /// the normalized path.
        /// </summary>
        public static async Task CopyAsync(this SftpClient client, string sourcePath, string destDirPath, CancellationToken token)
        {
            var sftpFile = await client.GetAsync(sourcePath).ConfigureAwait(false);
            NetworkResource sftpItem = null;

            if (sftpFile.IsDirectory)
            {
                sftpItem = NetworkResource.Folder(NetworkResource.NormalizePath(sftpFile.FullName));
            }
            else if (!sftpFile.IsDirectory)
            {
                sftpItem = NetworkResource.File(NetworkResource.NormalizePath(sftpFile.FullName), sftpFile.Length);
            }

            await ListItemsAsync(client, sftpItem, sftpFile.FullName, token).ConfigureAwait(false);
            await client.CopyAsync(sftpItem, sourcePath, destDirPath, token).ConfigureAwait(false);
        }

        //  DeleteAsync-----------------------------------------

        public static async Task DeleteAsync(this SftpClient client, string path, CancellationToken token)
        {
            var item = await client.GetAsync(path).ConfigureAwait(false);

            // Files are deleted directly. A directory has its contents removed depth first and is
            // removed itself last, once emptied. Cancellation between entries leaves already
            // deleted entries gone and the directory in place.
            if (!item.IsDirectory)
            {
                await client.DeleteFileAsync(item.FullName).ConfigureAwait(false);
            }
            else
            {
                var ftpItemList = await client.ListDirectoryAsync(item.FullName).ConfigureAwait(false);

                foreach (var ftpItem in ftpItemList)
                {
                    token.ThrowIfCancellationRequested();

                    if (ftpItem.Name == "." || ftpItem.Name == "..") continue;

                    if (!ftpItem.IsDirectory)
                    {
                        await client.DeleteFileAsync(ftpItem.FullName).ConfigureAwait(false);
                    }
                    else
                    {
                        await client.DeleteAsync(ftpItem.FullName, token).ConfigureAwait(false);
                    }
                }

                await client.DeleteDirectoryAsync(item.FullName).ConfigureAwait(false);
            }
        }


        //  DownloadAsync----------------------------------------

        private static async Task DownloadItemAsync(this SftpClient client, NetworkResource item, string folderPath, LoadingView loadingView, CancellationToken token)
        {
            // FileMode.Create truncates an existing local file. The path goes through
            // GetLocalItemPath, so names from the server cannot leave folderPath. Size.Value
            // relies on this being a file resource that carries its listed length.
            Stream stream = File.Open(GetLocalItemPath(folderPath, item.Name), FileMode.Create, FileAccess.Write);

            await client.DownloadFileAsync(item.Path, item.Size.Value, stream, loadingView, token).ConfigureAwait(false);
        }

        private static async Task DownloadAsync(this SftpClient client, NetworkResource item, string folderPath, CancellationToken token, LoadingView loadingView)
        {
            if (item.Type == NetworkResource.ResourceType.File)
            {
                await DownloadItemAsync(client, item, folderPath, loadingView, token).ConfigureAwait(false);
            }
            else
            {
                // Each folder is recreated locally under the same validated naming rule, and an
                // existing one is reused.
                string newFolderPath = GetLocalItemPath(folderPath, item.Name);

                if (!Directory.Exists(newFolderPath))
                {
                    Directory.CreateDirectory(newFolderPath);
                }

                foreach (var ftpItem in item.Resources)
                {
                    token.ThrowIfCancellationRequested();

                    if (ftpItem.Type == NetworkResource.ResourceType.File)
                    {
                        // The label shows the remote path of each file inside a folder before it
                        // downloads; a single top-level file leaves the label unchanged.
                        await OnMainThreadAsync(() =>
                        {
                            loadingView.ProcessingExtraText = ftpItem.Path;
                        }).ConfigureAwait(false);

                        await client.DownloadItemAsync(ftpItem, newFolderPath, loadingView, token).ConfigureAwait(false);
                    }
                    else
                    {
                        await client.DownloadAsync(ftpItem, newFolderPath, token, loadingView).ConfigureAwait(false);
                    }
                }
            }
        }

        /// <summary>
        /// Same sequence as the public CopyAsync: stat, build a root resource, list the tree, then
        /// download into folderPath.
        /// </summary>
        public static async Task DownloadAsync(this SftpClient client, string path, string folderPath, CancellationToken token, LoadingView loadingView)
        {
            var sftpFile = await client.GetAsync(path).ConfigureAwait(false);
            NetworkResource sftpItem = null;

            if (sftpFile.IsDirectory)
            {
                sftpItem = NetworkResource.Folder(NetworkResource.NormalizePath(sftpFile.FullName));
            }
            else if (!sftpFile.IsDirectory)
            {
                sftpItem = NetworkResource.File(NetworkResource.NormalizePath(sftpFile.FullName), sftpFile.Length);
            }

            await ListItemsAsync(client, sftpItem, sftpFile.FullName, token).ConfigureAwait(false);
            await client.DownloadAsync(sftpItem, folderPath, token, loadingView).ConfigureAwait(false);
        }

        //  MoveAsync--------------------------------------------

        public static async Task MoveAsync(this SftpClient client, FileSystemItem item, string path, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();

            // Moves the item into path, under its own name, by renaming it on the server; the
            // token is checked only before this single call.
            await client.RenameFileAsync(item.FullName, NetworkResource.GetFullPath(path, NetworkResource.GetName(item.FullName))).ConfigureAwait(false);
        }

        //  RenameAsync-------------------------------------------

        public static async Task RenameAsync(this SftpClient client, FileSystemItem item, string newName)
        {
            // Renames the item within its current directory.
            await client.RenameFileAsync(item.FullName, NetworkResource.GetFullPath(NetworkResource.GetDir(item.FullName), newName)).ConfigureAwait(false);
        }

        //  UploadAsync-----------------------------------

        public static async Task UploadAsync(this SftpClient client, string remotePath, string path, LoadingView loadingView, CancellationToken token)
        {
            // Uploads one local file to remotePath and passes the file length as the total size.
            // It differs from the folder overload only in parameter order: LoadingView before
            // CancellationToken selects this overload.
            var stream = File.Open(path, FileMode.Open, FileAccess.Read);
            await client.UploadFileAsync(stream, stream.Length, remotePath, loadingView, token).ConfigureAwait(false);
        }

        public static async Task UploadAsync(this SftpClient client, string path, string folderPath, CancellationToken token, LoadingView loadingView)
        {
            // The target remote folder is path joined with folderPath's name, and it is created
            // when missing.
            if (await client.ExistsAsync(NetworkResource.GetFullPath(path, NetworkResource.GetName(folderPath))).ConfigureAwait(false) is false)
            {
                await client.CreateDirectoryAsync(NetworkResource.GetFullPath(path, NetworkResource.GetName(folderPath))).ConfigureAwait(false);
            }

            // Subfolders are added before files, so each subfolder is uploaded recursively before
            // the files of the current folder.
            var fileSystemList = new FileSystemItems();
            var dirList = Directory.EnumerateDirectories(folderPath);

            foreach (var dirName in dirList)
            {
                fileSystemList.Add(FileSystemItem.Folder(dirName));
            }

            var fileList = Directory.EnumerateFiles(folderPath);

            foreach (var fileName in fileList)
            {
                fileSystemList.Add(FileSystemItem.File(fileName, (ulong)(new FileInfo(fileName)).Length));
            }

            foreach (var item in fileSystemList)
            {
                if (item.Type == FileSystemItem.ItemType.Folder)
                {
                    // Passing the token before loadingView selects this folder overload, not the
                    // single-file one. This level's target folder becomes the new remote parent.
                    await client.UploadAsync(NetworkResource.GetFullPath(path, NetworkResource.GetName(folderPath)), item.FullName, token, loadingView).ConfigureAwait(false);
                }
                else if (item.Type == FileSystemItem.ItemType.File)
                {
                    var stream = File.Open(item.FullName, FileMode.Open, FileAccess.Read);

                    await OnMainThreadAsync(() =>
                    {
                        // The label shows the local path of each file before it uploads.
                        loadingView.ProcessingExtraText = item.FullName;
                    }).ConfigureAwait(false);

                    await client.UploadFileAsync(stream, stream.Length, NetworkResource.GetFullPath(NetworkResource.GetFullPath(path, NetworkResource.GetName(folderPath)), item.Name), loadingView, token).ConfigureAwait(false);
                }
            }
        }
    }
}
