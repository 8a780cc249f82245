/*
 * Progress data for one read or write step: the bytes moved in that step, the running total, and
 * an optional expected total.
 */
using System;

namespace System.Net
{
    public class LoadingDataEventArgs : EventArgs
    {
        public int CurrentBytes { get; private set; }
        public long LoadingBytes { get; private set; }
        public long TotalBytes { get; private set; }
        public bool IsFinish
        {
            get
            {
                // A total of -1 marks it as unknown, so such a transfer never counts as finished.
                if (TotalBytes == -1)
                    return false;

                return LoadingBytes == TotalBytes;
            }
        }
        public double Progress
        {
            get
            {
                // Returns -1 while the total is unknown or nothing has moved yet; for example, 512
                // of 2048 bytes gives 25.0.
                if (TotalBytes != -1 && LoadingBytes != 0)
                    return ((double)LoadingBytes / (double)TotalBytes) * 100;

                return -1;
            }
        }

        public LoadingDataEventArgs(int bytes, long loadingBytes)
        {
            CurrentBytes = bytes;
            LoadingBytes = loadingBytes;
            // The two-argument form leaves the total unknown.
            TotalBytes = -1;
        }

        public LoadingDataEventArgs(int bytes, long loadingBytes, long totalBytes)
            : this(bytes, loadingBytes)
        {
            TotalBytes = totalBytes;
        }
    }
}
