/*
 * Progress data for a file upload: the bytes sent so far, paired with the resource being sent.
 */
using System;

namespace System.Net
{
    public class UploadFileEventArgs : EventArgs
    {
        public NetworkResource File { get; private set; }
        public long UploadBytes { get; private set; }
        /// <summary>
        /// The percentage of UploadBytes over File.Size, truncated to a byte; for example, 333 of
        /// 1000 bytes gives 33.
        /// </summary>
        public byte Progress
        {
            get { return (byte)((double)UploadBytes / (double)File.Size.Value * 100); }
        }

        public UploadFileEventArgs(NetworkResource file, long uploadBytes)
        {
            File = file;
            UploadBytes = uploadBytes;
        }
    }
}
