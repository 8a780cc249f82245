/*
 * Most methods wrap one synchronous SftpClient call in Task.Run so UI code can await it.
 * RenameFileAsync adds an existence check first, and CopyFileAsync copies between two server paths
 * by downloading into a local stream and uploading from it.
 */
using Renci.SshNet;
using Renci.SshNet.Sftp;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace SFTP_Manager.Utilities
{
    /// <summary>
    /// The SftpClient calls, run off the calling thread, that the app makes and SSH.NET lacks.
    /// </summary>
    public static class SftpUtilities
    {
        /// <summary>
        /// Returns the client's working directory directly, without starting a task.
        /// </summary>
        public static string GetCurrentDirectory(this SftpClient client) => client.WorkingDirectory;

        public static Task<IEnumerable<SftpFile>> ListDirectoryAsync(this SftpClient client, string path) => Task.Run(() => client.ListDirectory(path));

        public static Task<SftpFile> GetAsync(this SftpClient client, string path) => Task.Run(() => client.Get(path));

        public static Task<bool> ExistsAsync(this SftpClient client, string path) => Task.Run(() => client.Exists(path));

        public static Task CreateDirectoryAsync(this SftpClient client, string path) => Task.Run(() => client.CreateDirectory(path));

        public static Task DeleteFileAsync(this SftpClient client, string path) => Task.Run(() => client.DeleteFile(path));

        public static Task DeleteDirectoryAsync(this SftpClient client, string path) => Task.Run(() => client.DeleteDirectory(path));

        /// <summary>
        /// Throws SftpPathAlreadyExistsException, with newPath as the message, rather than renaming
        /// onto an existing path.
        /// </summary>
        public static Task RenameFileAsync(this SftpClient client, string oldPath, string newPath) => Task.Run(() =>
        {
            if (client.Exists(newPath))
                throw new SftpPathAlreadyExistsException(newPath);
            client.RenameFile(oldPath, newPath);
        });

        /// <summary>
        /// Copies a remote file to another remote path through the given stream, which it closes.
        /// </summary>
        public static Task CopyFileAsync(this SftpClient client, string sourcePath, string destPath, Stream stream, CancellationToken token) => Task.Run(() =>
        {
            // The stream is disposed whether the copy finishes, fails or is cancelled.
            using (stream)
            {
                // The whole file is downloaded into the stream before any upload starts, so the
                // stream must be writable, readable and seekable.
                client.DownloadFile(sourcePath, stream);
                // Inside the task the token is checked only here, between download and upload.
                // Passing it to Task.Run also keeps the task from starting if it is already
                // cancelled.
                token.ThrowIfCancellationRequested();
                // Rewinds so that the upload starts from the first downloaded byte.
                stream.Position = 0;
                client.UploadFile(stream, destPath);
            }
        }, token);
    }
}
