/*
 * Progress data for a file download: the bytes received so far, paired with the resource being
 * fetched.
 */
using System;

namespace System.Net
{
    public class DownloadFileEventArgs : EventArgs
    {
        public long DownloadBytes { get; private set; }
        public NetworkResource File { get; private set; }
        /// <summary>
        /// The percentage of DownloadBytes over File.Size, truncated to a byte; for example, 250 of
        /// 1000 bytes gives 25.
        /// </summary>
        public byte Progress
        {
            get { return (byte)((double)DownloadBytes / (double)File.Size.Value * 100); }
        }

        public DownloadFileEventArgs(NetworkResource file, long downloadBytes)
        {
            DownloadBytes = downloadBytes;
            File = file;
        }
    }
}
