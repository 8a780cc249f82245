/*
 * Both transfers run one chunked copy on a thread-pool task. The copy reads up to 64 KiB at a time
 * until the source returns 0 and reports the running byte count against the given total through a
 * LoadingDataProgress. That progress handler posts the percentage text to the main thread. The
 * remote stream is opened inside the task and disposed together with the caller's stream.
 */
using Renci.SshNet;
using SFTP_Manager.Views;
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SFTP_Manager.Utilities
{
    /// <summary>
    /// Transfers that show their percentage in the loading view, stop on the token and close the
    /// stream they were given.
    /// </summary>
    public static class ProgressUtilities
    {
        private const int BufferSize = 64 * 1024;

        /// <summary>
        /// size serves only as the total for the percentage; the copy itself reads until the remote
        /// stream ends.
        /// </summary>
        public static Task DownloadFileAsync(this SftpClient client, string path, long size, Stream stream, LoadingView loadingView, CancellationToken token) => Task.Run(() =>
        {
            using (stream)
            using (var remoteStream = client.OpenRead(path))
                CopyStream(remoteStream, stream, size, loadingView, token);
        });

        public static Task UploadFileAsync(this SftpClient client, Stream stream, long length, string remotePath, LoadingView loadingView, CancellationToken token) => Task.Run(() =>
        {
            using (stream)
            using (var remoteStream = client.Create(remotePath))
                CopyStream(stream, remoteStream, length, loadingView, token);
        });

        private static void CopyStream(Stream source, Stream destination, long length, LoadingView loadingView, CancellationToken token)
        {
            // The update is posted to the main thread because Report runs on the copying thread.
            var progress = new LoadingDataProgress((s, e) => Device.BeginInvokeOnMainThread(() =>
            {
                loadingView.IsProgressTextVisible = true;
                loadingView.ProgressText = String.Format("{0:0}%", e.Progress);
            }));
            var buffer = new byte[BufferSize];
            long loadingBytes = 0;
            int count;
            while ((count = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                // Checked after each read, so a cancel stops the copy before that chunk is written
                // and the chunk is discarded.
                token.ThrowIfCancellationRequested();
                destination.Write(buffer, 0, count);
                loadingBytes += count;
                // With length 400 and chunks of 100 bytes, the reports show 25%, 50%, 75% and
                // 100%.
                progress.Report(new LoadingDataEventArgs(count, loadingBytes, length));
            }
        }
    }
}
